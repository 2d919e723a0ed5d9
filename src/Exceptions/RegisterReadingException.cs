/*
 * Prefixes register-read failure detail from ControlModbus with a fixed leading line.
 */
using System;

namespace ModbusController.Exceptions
{
    public class RegisterReadingException : ApplicationException
    {
        public RegisterReadingException(string info)
            : base($"Не удалось прочитать значение из регистра. \n{info}")
        {
        }
    }
}

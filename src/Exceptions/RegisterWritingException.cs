/*
 * Prefixes register-write failure detail, including the value, with a fixed leading line.
 */
using System;

namespace ModbusController.Exceptions
{
    public class RegisterWritingException : ApplicationException
    {
        public RegisterWritingException(string info)
            : base($"Не удалось записать значение в регистр. \n{info}")
        {
        }
    }
}

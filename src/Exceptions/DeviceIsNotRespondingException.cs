/*
 * Signals that a slave did not answer before the timeout; the message carries a checklist of slave
 * address, port, cabling and power.
 */
using System;

namespace ModbusController.Exceptions
{
    public class DeviceIsNotRespondingException : ApplicationException
    {
        private const string DeviceIsNotRespondingMessage =
            "\n Устройство не отвечает. Пожалуйста, проверьте: \n 0. Адрес ведомого устройства. \n 1. Выбранный " +
            " порт.  \n 2. Подключение устройства к  порту. \n 3.  Устройство включено.";

        private const string TimeOutMessage = "\n Отмена по тайм-аут. TimeOut значение: ";

        public DeviceIsNotRespondingException()
            : base(DeviceIsNotRespondingMessage)
        {
        }

        /// <summary>
        /// Puts the timeout in ms before the checklist; ControlModbus passes its current TimeOut
        /// here.
        /// </summary>
        public DeviceIsNotRespondingException(int timeOut)
            : base($"\n Отмена по тайм-аут. TimeOut значение:{timeOut} ms.{DeviceIsNotRespondingMessage}")
        {
        }
    }
}

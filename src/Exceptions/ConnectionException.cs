/*
 * Signals port open, close, already-open or not-connected errors from ControlModbus.
 */
using System;

namespace ModbusController.Exceptions
{
    public class ConnectionException : ApplicationException
    {
        public ConnectionException(string message) : base(message)
        {
        }
    }
}

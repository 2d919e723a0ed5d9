// Replaces NModbus, which the package registry doesn't serve; only what ModbusController calls.
using System;

namespace Modbus
{
    /// <summary>
    /// Thrown when the device answers with a Modbus exception reply.
    /// </summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte function, byte exceptionCode)
            : base($"Modbus exception reply to function {function}: exception code {exceptionCode}.")
        {
        }
    }
}

// Replaces NModbus, which the package registry doesn't serve; only what ModbusController calls.
using Modbus.IO;

namespace Modbus.Device
{
    /// <summary>
    /// Modbus master on a serial line; addresses and values are register numbers and 16-bit words.
    /// </summary>
    public interface IModbusSerialMaster
    {
        ModbusRtuTransport Transport { get; }

        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }
}

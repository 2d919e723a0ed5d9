// Replaces NModbus, which the package registry doesn't serve; only what ModbusController calls.
using System.IO.Ports;
using Modbus.IO;

namespace Modbus.Device
{
    /// <summary>
    /// Builds the request data of each function and reads the registers out of the reply.
    /// </summary>
    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private ModbusSerialMaster(SerialPort serialPort)
        {
            Transport = new ModbusRtuTransport(serialPort);
        }

        /// <summary>
        /// The port is used as it is; the caller opens and closes it.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        public ModbusRtuTransport Transport { get; private set; }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, 3, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, 4, startAddress, numberOfPoints);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Transport.Request(slaveAddress, 6, Words(registerAddress, value));
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            Transport.Request(slaveAddress, 16,
                              [.. Words(startAddress, (ushort) data.Length), (byte) (data.Length * 2), .. Words(data)]);
        }

        /// <summary>
        /// The reply holds a byte count, then the registers, high byte first.
        /// </summary>
        private ushort[] ReadRegisters(byte slaveAddress, byte function, ushort startAddress, ushort numberOfPoints)
        {
            var reply = Transport.Request(slaveAddress, function, Words(startAddress, numberOfPoints));
            var registers = new ushort[reply[0] / 2];
            for (var i = 0; i < registers.Length; i++)
            {
                registers[i] = (ushort) (reply[1 + 2 * i] << 8 | reply[2 + 2 * i]);
            }
            return registers;
        }

        private static byte[] Words(params ushort[] words)
        {
            var bytes = new byte[words.Length * 2];
            for (var i = 0; i < words.Length; i++)
            {
                bytes[2 * i] = (byte) (words[i] >> 8);
                bytes[2 * i + 1] = (byte) words[i];
            }
            return bytes;
        }
    }
}

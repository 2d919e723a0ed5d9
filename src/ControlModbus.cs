/*
 * Drives a Modbus RTU master over one serial port: the constructor builds the port and master, and
 * Connect and Disconnect open and close the port while keeping a connection flag. Each typed read
 * or write first checks that flag, then sends one request through the master. A timeout becomes
 * DeviceIsNotRespondingException, and a slave error becomes RegisterReadingException or
 * RegisterWritingException naming the slave, register and type. ByteOperations converts values,
 * and 32-bit values occupy two consecutive registers. HoldingRegister and InputRegister are typed
 * views that call back into this object.
 */
using System;
using System.IO.Ports;
using Modbus.Device;
using ModbusController.Exceptions;
using ModbusException = Modbus.SlaveException;

namespace ModbusController
{
    public class ControlModbus : IModbusDriver
    {
        /// <summary>
        /// Records only what Connect and Disconnect last did; nothing here asks the port itself
        /// whether it is open.
        /// </summary>
        private enum ConnectionStatus
        {
            Connected,
            Disconnected
        }

        /// <summary>
        /// Member names appear in exception messages through ToString.
        /// </summary>
        private enum SupportedTypes
        {
            Byte,
            SByte,
            UInt16,
            Int16,
            UInt32,
            Int32
        }

        /// <summary>
        /// Starts as Disconnected and is checked by TestConnection at the start of every read and
        /// write.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly IModbusSerialMaster _modbusSerialMaster;
        private readonly SerialPort _serialPort;

        public ControlModbus(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // The port is only created here; it stays closed until Connect opens it.
            _serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            // The master must exist before the TimeOut, Retries and WaitToRetry setters below run,
            // since they write to its Transport.
            _modbusSerialMaster = ModbusSerialMaster.CreateRtu(_serialPort);
            _connectionStatus = ConnectionStatus.Disconnected;
            // Both views hold this instance and send their reads and writes back through it.
            HoldingRegister = new HoldingRegister(this);
            InputRegister = new InputRegister(this);

            // These go through the property setters, so TimeOut sets both read and write timeouts
            // of the transport to 1000.
            TimeOut = 1000;
            Retries = 5;
            WaitToRetry = 250;
        }

        public void Connect()
        {
            // A second Connect without a Disconnect in between throws instead of reopening.
            if (_connectionStatus == ConnectionStatus.Disconnected)
            {
                try
                {
                    _serialPort.Open();
                    _connectionStatus = ConnectionStatus.Connected;
                }
                catch (Exception)
                {
                    // Any exception from Open, whatever its type, is replaced by this one, and the
                    // flag stays Disconnected.
                    throw new ConnectionException("Порт не может быть открыт. Проверете настроики порта");
                }
            }
            else
            {
                throw new ConnectionException("Порт уже открыт.");
            }
        }

        public void Disconnect()
        {
            try
            {
                // Close is attempted whatever the flag says; the flag changes only if Close
                // returns normally.
                _serialPort.Close();
                _connectionStatus = ConnectionStatus.Disconnected;
            }
            catch (Exception)
            {
                throw new ConnectionException(" Порт недоступен. Отключить не удалось.");
            }
        }

        /// <summary>
        /// Builds the detail text passed to RegisterReadingException.
        /// </summary>
        private static string GenLogMessage(byte slaveAddress, ushort registerAddress, string valueType)
        {
            return string.Format("Инфо: [slave address: {0} | register address {1} | type: {2}]",
                                    slaveAddress, registerAddress, valueType);
        }

        /// <summary>
        /// Taking the value as long lets every supported type, uint included, be logged without
        /// loss.
        /// </summary>
        private static string GenLogMessage(byte slaveAddress, ushort registerAddress, long value, string valueType)
        {
            return string.Format("Инфо: [value: {0} | slave address: {1} | register address {2} | type: {3}]",
                                    value, slaveAddress, registerAddress, valueType);
        }

        /// <summary>
        /// Reads one register and keeps only its low 8 bits through the unchecked cast, so 0x0134
        /// returns 0x34.
        /// </summary>
        public byte ReadByte_HoldingRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            // The initial 0 only satisfies definite assignment: both catch helpers always throw,
            // so it is never returned after a caught failure.
            byte bytesToRead = 0;
            try
            {
                bytesToRead = (byte) _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 1)[0];
            }
            catch (TimeoutException)
            {
                // Exceptions other than TimeoutException and SlaveException pass through
                // unwrapped.
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Byte);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Same as ReadByte_HoldingRegisters, but issues an input-register read.
        /// </summary>
        public byte ReadByte_InputRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            byte bytesToRead = 0;
            try
            {
                bytesToRead = (byte) _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 1)[0];
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Byte);
            }
            return bytesToRead;
        }

        /// <summary>
        /// The register's bits are taken as two's complement, so 0xFFFF returns -1 and 0x7FFF
        /// returns 32767.
        /// </summary>
        public short ReadInt16_HoldingRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            short bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.UInt16ToInt16(
                                                 _modbusSerialMaster.ReadHoldingRegisters(slaveAddress,
                                                                                          registerAddress, 1)[0]);
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int16);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Input-register counterpart of ReadInt16_HoldingRegisters, with the same conversion.
        /// </summary>
        public short ReadInt16_InputRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            short bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.UInt16ToInt16(
                                                 _modbusSerialMaster.ReadInputRegisters(slaveAddress,
                                                                                        registerAddress, 1)[0]);
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int16);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Reads two registers starting at registerAddress, the first being the high word, so
        /// [0xFFFF, 0xFFFE] returns -2.
        /// </summary>
        public int ReadInt32_HoldingRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            int bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.TwoRegisterToInt32(_modbusSerialMaster.ReadHoldingRegisters(slaveAddress,
                                                                                               registerAddress, 2));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int32);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Input-register counterpart of ReadInt32_HoldingRegisters, with the same word order.
        /// </summary>
        public int ReadInt32_InputRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            int bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.TwoRegisterToInt32(_modbusSerialMaster.ReadInputRegisters(slaveAddress,
                                                                                             registerAddress, 2));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int32);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Only the register's low byte is used, taken as signed: 0x00FF returns -1, 0x007F returns
        /// 127.
        /// </summary>
        public sbyte ReadSByte_HoldingRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            sbyte bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.UInt16ToSByte(
                                                 _modbusSerialMaster.ReadHoldingRegisters(slaveAddress,
                                                                                          registerAddress, 1)[0]);
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.SByte);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Input-register counterpart of ReadSByte_HoldingRegisters.
        /// </summary>
        public sbyte ReadSByte_InputRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            sbyte bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.UInt16ToSByte(
                                                 _modbusSerialMaster.ReadInputRegisters(slaveAddress,
                                                                                        registerAddress, 1)[0]);
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.SByte);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Returns the register as it is, with no conversion.
        /// </summary>
        public ushort ReadUInt16_HoldingRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            ushort bytesToRead = 0;
            try
            {
                bytesToRead =
                    _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 1)[0];
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt16);
            }
            return bytesToRead;
        }

        public ushort ReadUInt16_InputRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            ushort bytesToRead = 0;
            try
            {
                bytesToRead =
                    _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 1)[0];
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt16);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Reads two registers from registerAddress, high word first: [1, 0] returns 65536.
        /// </summary>
        public uint ReadUInt32_HoldingRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            uint bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.TwoRegisterToUInt32(_modbusSerialMaster.ReadHoldingRegisters(slaveAddress,
                                                                                                registerAddress, 2));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt32);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Input-register counterpart of ReadUInt32_HoldingRegisters.
        /// </summary>
        public uint ReadUInt32_InputRegisters(byte slaveAddress, ushort registerAddress)
        {
            TestConnection();
            uint bytesToRead = 0;
            try
            {
                bytesToRead =
                    ByteOperations.TwoRegisterToUInt32(_modbusSerialMaster.ReadInputRegisters(slaveAddress,
                                                                                              registerAddress, 2));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt32);
            }
            return bytesToRead;
        }

        /// <summary>
        /// Throws ConnectionException before any request is sent when Connect has not succeeded or
        /// Disconnect has run.
        /// </summary>
        private void TestConnection()
        {
            if (_connectionStatus == ConnectionStatus.Disconnected)
            {
                throw new ConnectionException("Driver is not connected. Use Connect() method.");
            }
        }

        /// <summary>
        /// Puts the current TimeOut, in ms, into the exception message.
        /// </summary>
        private void ThrowDeviceIsNotRespondingException()
        {
            throw new DeviceIsNotRespondingException(TimeOut);
        }

        /// <summary>
        /// Always throws; its void return lets callers fall through to their own return statement
        /// for the compiler.
        /// </summary>
        private static void ThrowRegisterReadingException(byte slaveAddress, ushort registerAddress,
                                                          SupportedTypes type)
        {
            throw new RegisterReadingException(GenLogMessage(slaveAddress, registerAddress, type.ToString()));
        }

        /// <summary>
        /// Always throws, logging the value the caller tried to write.
        /// </summary>
        private static void ThrowRegisterWritingException(byte slaveAddress, ushort registerAddress, long value,
                                                          SupportedTypes type)
        {
            throw new RegisterWritingException(GenLogMessage(slaveAddress, registerAddress, value, type.ToString()));
        }

        /// <summary>
        /// The byte is widened to a register with a zero high byte, so 0xAB writes 0x00AB.
        /// </summary>
        public void WriteByte(byte slaveAddress, ushort registerAddress, byte value)
        {
            TestConnection();
            try
            {
                _modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, value);
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.Byte);
            }
        }

        /// <summary>
        /// The short's bits go out unchanged: -1 writes 0xFFFF.
        /// </summary>
        public void WriteInt16(byte slaveAddress, ushort registerAddress, short value)
        {
            TestConnection();
            try
            {
                _modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, ByteOperations.Int16ToUInt16(value));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.Int16);
            }
        }

        /// <summary>
        /// Writes both registers in one request, high word at registerAddress and low word at the
        /// next address; -2 writes [0xFFFF, 0xFFFE].
        /// </summary>
        public void WriteInt32(byte slaveAddress, ushort registerAddress, int value)
        {
            TestConnection();
            try
            {
                _modbusSerialMaster.WriteMultipleRegisters(slaveAddress, registerAddress, ByteOperations.Int32ToTwoRegister(value));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.Int32);
            }
        }

        /// <summary>
        /// The sbyte is sign-extended, so -1 writes 0xFFFF, which ReadSByte turns back into -1 from
        /// its low byte.
        /// </summary>
        public void WriteSByte(byte slaveAddress, ushort registerAddress, sbyte value)
        {
            TestConnection();
            try
            {
                _modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, ByteOperations.SByteToUInt16(value));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.SByte);
            }
        }

        /// <summary>
        /// Writes the value to one register without conversion.
        /// </summary>
        public void WriteUInt16(byte slaveAddress, ushort registerAddress, ushort value)
        {
            TestConnection();
            try
            {
                _modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, value);
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.UInt16);
            }
        }

        /// <summary>
        /// Always writes two registers, even when the value fits in one: 5 writes [0, 5].
        /// </summary>
        public void WriteUInt32(byte slaveAddress, ushort registerAddress, uint value)
        {
            TestConnection();
            try
            {
                _modbusSerialMaster.WriteMultipleRegisters(slaveAddress, registerAddress, ByteOperations.UInt32ToTwoRegister(value));
            }
            catch (TimeoutException)
            {
                ThrowDeviceIsNotRespondingException();
            }
            catch (ModbusException)
            {
                ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.UInt32);
            }
        }


        /// <summary>
        /// The setter rethrows an InvalidOperationException from the port as a new one whose
        /// message adds that the connection must be closed first; the original is not attached as
        /// the inner exception.
        /// </summary>
        public int BaudRate
        {
            get { return _serialPort.BaudRate; }
            set
            {
                try
                {
                    _serialPort.BaudRate = value;
                }
                catch (InvalidOperationException e)
                {
                    throw new InvalidOperationException(
                        e.Message + "\n Необходимо отключить соединение прежде чем изменять скорость.");
                }
            }
        }

        /// <summary>
        /// Typed view that reads holding registers; its writes go to holding registers.
        /// </summary>
        public Register HoldingRegister { get; private set; }

        /// <summary>
        /// Typed view that reads input registers; its writes go to holding registers.
        /// </summary>
        public Register InputRegister { get; private set; }

        /// <summary>
        /// Reports the flag set by Connect and Disconnect, not the port's own open state.
        /// </summary>
        public bool IsConnected
        {
            get { return _connectionStatus == ConnectionStatus.Connected; }
        }

        /// <summary>
        /// Setter uses the same rethrow pattern as BaudRate, with a note about changing the port.
        /// </summary>
        public string PortName
        {
            get { return _serialPort.PortName; }
            set
            {
                try
                {
                    _serialPort.PortName = value;
                }
                catch (InvalidOperationException e)
                {
                    throw new InvalidOperationException(
                        e.Message + "\n Необходимо отключить соединение прежде чем изменять Порт.");
                }
            }
        }

        /// <summary>
        /// Passed straight to the master's transport; the constructor sets 5.
        /// </summary>
        public int Retries
        {
            get { return _modbusSerialMaster.Transport.Retries; }
            set { _modbusSerialMaster.Transport.Retries = value; }
        }

        /// <summary>
        /// The getter returns only the read timeout; the setter changes the read and write timeouts
        /// together.
        /// </summary>
        public int TimeOut
        {
            get { return _modbusSerialMaster.Transport.ReadTimeout; }
            set
            {
                _modbusSerialMaster.Transport.ReadTimeout = value;
                _modbusSerialMaster.Transport.WriteTimeout = value;
            }
        }

        /// <summary>
        /// In milliseconds, as the transport property name says; the constructor sets 250.
        /// </summary>
        public int WaitToRetry
        {
            get { return _modbusSerialMaster.Transport.WaitToRetryMilliseconds; }
            set { _modbusSerialMaster.Transport.WaitToRetryMilliseconds = value; }
        }
    }
}

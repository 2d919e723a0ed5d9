// Replaces NModbus, which the package registry doesn't serve; only what ModbusController calls.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Modbus.IO
{
    /// <summary>
    /// Modbus RTU framing over a serial port: slave address, function, data, CRC-16/MODBUS low
    /// byte first.
    /// </summary>
    public class ModbusRtuTransport
    {
        private readonly SerialPort _serialPort;

        internal ModbusRtuTransport(SerialPort serialPort)
        {
            _serialPort = serialPort;
        }

        /// <summary>
        /// How many more times a request that gets no reply is sent.
        /// </summary>
        public int Retries { get; set; }

        public int ReadTimeout
        {
            get { return _serialPort.ReadTimeout; }
            set { _serialPort.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _serialPort.WriteTimeout; }
            set { _serialPort.WriteTimeout = value; }
        }

        public int WaitToRetryMilliseconds { get; set; }

        /// <summary>
        /// Sends one request and gives the data of its reply, between the function and the CRC. No
        /// reply within ReadTimeout is tried again Retries times, then the TimeoutException goes on.
        /// </summary>
        internal byte[] Request(byte slaveAddress, byte function, byte[] data)
        {
            var frame = new byte[data.Length + 4];
            frame[0] = slaveAddress;
            frame[1] = function;
            data.CopyTo(frame, 2);
            var crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte) crc;
            frame[frame.Length - 1] = (byte) (crc >> 8);

            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    _serialPort.DiscardInBuffer();
                    _serialPort.Write(frame, 0, frame.Length);
                    return ReadReply(slaveAddress, function);
                }
                catch (TimeoutException) when (attempt < Retries)
                {
                    Thread.Sleep(WaitToRetryMilliseconds);
                }
            }
        }

        /// <summary>
        /// The length follows from the head: an exception reply has one code byte, a read reply
        /// gives its byte count, a write reply echoes address and value or quantity.
        /// </summary>
        private byte[] ReadReply(byte slaveAddress, byte function)
        {
            var reply = new byte[260];
            _serialPort.BaseStream.ReadExactly(reply, 0, 3);
            var length = (reply[1] & 0x80) != 0 ? 5 : reply[1] == 3 || reply[1] == 4 ? reply[2] + 5 : 8;
            _serialPort.BaseStream.ReadExactly(reply, 3, length - 3);

            if (Crc(reply, length - 2) != (reply[length - 2] | reply[length - 1] << 8))
            {
                throw new IOException("Modbus reply with a wrong CRC.");
            }
            if (reply[0] != slaveAddress)
            {
                throw new IOException($"Modbus reply from slave {reply[0]} instead of {slaveAddress}.");
            }
            if (reply[1] == (function | 0x80))
            {
                throw new SlaveException(function, reply[2]);
            }
            if (reply[1] != function)
            {
                throw new IOException($"Modbus reply with function {reply[1]} instead of {function}.");
            }
            return reply[2..(length - 2)];
        }

        /// <summary>
        /// CRC-16/MODBUS: reflected polynomial 0xA001, start 0xFFFF.
        /// </summary>
        private static ushort Crc(byte[] bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort) (crc >> 1 ^ 0xA001) : (ushort) (crc >> 1);
                }
            }
            return crc;
        }
    }
}

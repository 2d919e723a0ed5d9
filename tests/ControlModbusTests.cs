/*
 * xUnit tests that drive the device process started once per class by DeviceFixture. Each test
 * makes its own driver on the fixture's port, and WithConnectedDriver connects it and disconnects
 * it afterwards, so the next test can open the port again. The tests check the connection state
 * rules and each type's conversion over holding and input registers. They also check that an
 * InputRegister write lands in a holding register, and how a silent slave or an out-of-table
 * address maps to the driver's exception types and message texts.
 */
using System;
using ModbusController.Exceptions;
using Xunit;

namespace ModbusController.Tests
{
    /// <summary>
    /// Runs against the device stand-in, one test at a time, since a serial port opens only once.
    /// </summary>
    public class ControlModbusTests : IClassFixture<DeviceFixture>
    {
        private const byte SlaveAddress = 1;

        private readonly DeviceFixture _device;

        public ControlModbusTests(DeviceFixture device)
        {
            _device = device;
        }

        /// <summary>
        /// Disconnects in finally, so a failing assertion still releases the port for the following
        /// tests.
        /// </summary>
        private void WithConnectedDriver(Action<ControlModbus> test)
        {
            var driver = DeviceFixture.NewDriver(_device.PortName);
            driver.Connect();
            try
            {
                test(driver);
            }
            finally
            {
                driver.Disconnect();
            }
        }

        [Fact]
        public void ConnectAndDisconnect_TrackTheStateAndRefuseMisuse()
        {
            var driver = DeviceFixture.NewDriver(_device.PortName);
            // Any register access before Connect is refused with ConnectionException.
            Assert.Throws<ConnectionException>(() => driver.ReadUInt16_HoldingRegisters(SlaveAddress, 0));
            Assert.False(driver.IsConnected);

            driver.Connect();
            Assert.True(driver.IsConnected);
            // A second Connect is refused and leaves the open connection as it was.
            Assert.Throws<ConnectionException>(() => driver.Connect());
            Assert.True(driver.IsConnected);

            driver.Disconnect();
            Assert.False(driver.IsConnected);

            // A path with no port behind it makes Connect throw ConnectionException, and
            // IsConnected stays false.
            var missing = DeviceFixture.NewDriver("/nonexistent/port");
            Assert.Throws<ConnectionException>(() => missing.Connect());
            Assert.False(missing.IsConnected);
        }

        [Fact]
        public void HoldingRegister_WritesAndReadsBackEachType()
        {
            WithConnectedDriver(driver =>
            {
                var holding = driver.HoldingRegister;
                // Every write here targets address 0 and overwrites the one before, so each read
                // checks only the latest write.
                holding.WriteByte(SlaveAddress, 0, 200);
                Assert.Equal(200, holding.ReadByte(SlaveAddress, 0));
                holding.WriteSByte(SlaveAddress, 0, -5);
                Assert.Equal(-5, holding.ReadSByte(SlaveAddress, 0));
                holding.WriteUInt16(SlaveAddress, 0, 65535);
                Assert.Equal(65535, holding.ReadUInt16(SlaveAddress, 0));
                holding.WriteUInt16(SlaveAddress, 0, 0x01FE);
                // 0x01FE read as SByte gives -2, so only the low byte 0xFE is used and the high
                // byte 0x01 is ignored.
                Assert.Equal(-2, holding.ReadSByte(SlaveAddress, 0));
                holding.WriteInt16(SlaveAddress, 0, -2);
                Assert.Equal(-2, holding.ReadInt16(SlaveAddress, 0));
                holding.WriteInt32(SlaveAddress, 0, -70000);
                Assert.Equal(-70000, holding.ReadInt32(SlaveAddress, 0));

                // 65538 is 0x00010002, and the word reads show the high word 1 at address 0 and
                // the low word 2 at address 1.
                holding.WriteUInt32(SlaveAddress, 0, 65538);
                Assert.Equal(65538u, holding.ReadUInt32(SlaveAddress, 0));
                Assert.Equal(1, holding.ReadUInt16(SlaveAddress, 0));
                Assert.Equal(2, holding.ReadUInt16(SlaveAddress, 1));
            });
        }

        [Fact]
        public void InputRegister_ReadsTheDeviceValuesAsEachType()
        {
            WithConnectedDriver(driver =>
            {
                // The device holds 0x0080, 0x00FF, 0xFFFF, 0x0001, 0x0002 from address 0 on.
                var input = driver.InputRegister;
                // The low byte 0x80 of register 0 read as signed gives -128.
                Assert.Equal(-128, input.ReadSByte(SlaveAddress, 0));
                Assert.Equal(-1, input.ReadSByte(SlaveAddress, 1));
                Assert.Equal(255, input.ReadByte(SlaveAddress, 1));
                Assert.Equal(65535, input.ReadUInt16(SlaveAddress, 2));
                Assert.Equal(-1, input.ReadInt16(SlaveAddress, 2));
                // Registers 2 and 3, 0xFFFF then 0x0001, form 0xFFFF0001, which is -65535 as
                // Int32.
                Assert.Equal(-65535, input.ReadInt32(SlaveAddress, 2));
                // Registers 3 and 4 form 0x00010002, which is 65538.
                Assert.Equal(65538u, input.ReadUInt32(SlaveAddress, 3));
            });
        }

        [Fact]
        public void InputRegister_WriteLandsInTheHoldingRegister()
        {
            WithConnectedDriver(driver =>
            {
                // The write goes to holding register 10, while input register 10 still reads 0.
                driver.InputRegister.WriteUInt16(SlaveAddress, 10, 1234);
                Assert.Equal(1234, driver.HoldingRegister.ReadUInt16(SlaveAddress, 10));
                Assert.Equal(0, driver.InputRegister.ReadUInt16(SlaveAddress, 10));
            });
        }

        [Fact]
        public void PortName_ChangedWhileConnected_ThrowsWithTheHint()
        {
            WithConnectedDriver(driver =>
            {
                // The port cannot be renamed while connected, and the message must carry this
                // exact hint text.
                var exception = Assert.Throws<InvalidOperationException>(() => driver.PortName = "/tmp/other");
                Assert.Contains("Необходимо отключить соединение прежде чем изменять Порт.", exception.Message);
            });
        }

        [Fact]
        public void SlaveThatNothingAnswers_ThrowsDeviceIsNotResponding()
        {
            WithConnectedDriver(driver =>
            {
                // A short timeout, one retry and a 10 ms pause keep the wait for the silent slave
                // 7 short.
                driver.TimeOut = 100;
                driver.Retries = 1;
                driver.WaitToRetry = 10;
                var exception = Assert.Throws<DeviceIsNotRespondingException>(() => driver.ReadUInt16_HoldingRegisters(7, 0));
                Assert.Contains("TimeOut значение:100 ms", exception.Message);
                // A driver-level write to the silent slave maps to the same exception as a read.
                Assert.Throws<DeviceIsNotRespondingException>(() => driver.WriteUInt16(7, 0, 1));
            });
        }

        [Fact]
        public void RegisterOutsideTheTables_ThrowsReadingAndWritingExceptions()
        {
            WithConnectedDriver(driver =>
            {
                // Address 100 is outside the device's tables, and the message names the slave, the
                // address and the type.
                var reading = Assert.Throws<RegisterReadingException>(() => driver.ReadUInt16_InputRegisters(SlaveAddress, 100));
                Assert.Contains("[slave address: 1 | register address 100 | type: UInt16]", reading.Message);
                // An Int32 at 99 spans registers 99 and 100, so the write fails and the message
                // also names the value.
                var writing = Assert.Throws<RegisterWritingException>(() => driver.WriteInt32(SlaveAddress, 99, 5));
                Assert.Contains("[value: 5 | slave address: 1 | register address 99 | type: Int32]", writing.Message);
            });
        }
    }
}

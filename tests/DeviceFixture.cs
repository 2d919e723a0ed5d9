/*
 * Starts python3 on stubs/modbus_device.py, which it finds by walking up from the test output
 * directory. It passes the script a fresh temporary port path and the InputValues as decimal
 * arguments. The constructor then polls until a driver can connect and read input register 0 of
 * slave 1. Dispose sends SIGTERM and waits for the process to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace ModbusController.Tests
{
    /// <summary>
    /// Starts stubs/modbus_device.py on a fresh port path with InputValues in its input registers,
    /// waits until it serves and stops it afterwards.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        public static readonly ushort[] InputValues = { 0x0080, 0x00FF, 0xFFFF, 0x0001, 0x0002 };

        /// <summary>
        /// The GUID gives each fixture its own port path, so runs never share a port.
        /// </summary>
        public readonly string PortName = Path.Combine(Path.GetTempPath(), "modbus-" + Guid.NewGuid().ToString("N"));

        private readonly Process _device;

        public DeviceFixture()
        {
            var directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "stubs", "modbus_device.py")))
            {
                directory = Path.GetDirectoryName(directory);
            }
            var start = new ProcessStartInfo("/usr/bin/python3");
            start.ArgumentList.Add(Path.Combine(directory, "stubs", "modbus_device.py"));
            start.ArgumentList.Add(PortName);
            foreach (var value in InputValues)
            {
                // Values are passed in address order from input register 0.
                start.ArgumentList.Add(value.ToString());
            }
            _device = Process.Start(start);

            // Attempts run 200 ms apart, and failures are caught only for attempts 0 to 49. The
            // 51st failure, after about 10 s, is thrown out of the constructor.
            for (var attempt = 0; ; attempt++)
            {
                var driver = NewDriver(PortName);
                try
                {
                    driver.Connect();
                    driver.ReadUInt16_InputRegisters(1, 0);
                    return;
                }
                catch (Exception) when (attempt < 50)
                {
                    Thread.Sleep(200);
                }
                finally
                {
                    // Each probe driver is closed, so that the tests can open the port themselves.
                    if (driver.IsConnected)
                    {
                        driver.Disconnect();
                    }
                }
            }
        }

        public static ControlModbus NewDriver(string portName)
        {
            return new ControlModbus(portName, 9600, Parity.None, 8, StopBits.One);
        }

        /// <summary>
        /// SIGTERM, so that the device stops its socat too.
        /// </summary>
        public void Dispose()
        {
            // Waits for kill to finish, then for the device process itself to exit.
            Process.Start("kill", "-TERM " + _device.Id).WaitForExit();
            _device.WaitForExit();
        }
    }
}

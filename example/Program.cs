/*
 * Command-line example that opens a ControlModbus driver on the given serial port at 9600 baud, 8
 * data bits, no parity and one stop bit. It writes an Int32 to a slave's holding registers and
 * prints it read back three ways: as one Int32, as two words, and as the two input registers at
 * the same addresses. It exits with 2 on a wrong argument count, 1 on a driver
 * ApplicationException and 0 on success, and closes the port afterwards only if it was opened.
 */
using System;
using System.IO.Ports;

namespace ModbusController.Example
{
    /// <summary>
    /// Writes VALUE as Int32 to the holding registers REGISTER and REGISTER + 1 of the slave, then
    /// reads them back through both register views.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: PORT SLAVE_ADDRESS REGISTER_ADDRESS VALUE");
                return 2;
            }

            var driver = new ControlModbus(args[0], 9600, Parity.None, 8, StopBits.One);
            var slaveAddress = byte.Parse(args[1]);
            var registerAddress = ushort.Parse(args[2]);
            try
            {
                driver.Connect();
                driver.HoldingRegister.WriteInt32(slaveAddress, registerAddress, int.Parse(args[3]));
                Console.WriteLine("Holding registers as Int32: {0}",
                                  driver.HoldingRegister.ReadInt32(slaveAddress, registerAddress));
                Console.WriteLine("Holding registers as words: {0} {1}",
                                  driver.HoldingRegister.ReadUInt16(slaveAddress, registerAddress),
                                  driver.HoldingRegister.ReadUInt16(slaveAddress, (ushort) (registerAddress + 1)));
                // Input registers are a separate table on the device, so these words need not
                // match the value just written.
                Console.WriteLine("Input registers as words: {0} {1}",
                                  driver.InputRegister.ReadUInt16(slaveAddress, registerAddress),
                                  driver.InputRegister.ReadUInt16(slaveAddress, (ushort) (registerAddress + 1)));
                return 0;
            }
            // Every exception of ModbusController.Exceptions is an ApplicationException.
            catch (ApplicationException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // Connect may have thrown, leaving no open port to close.
                if (driver.IsConnected)
                {
                    driver.Disconnect();
                }
            }
        }
    }
}

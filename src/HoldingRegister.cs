/*
 * Register view that sends every read to the holding-register methods of ControlModbus. Its writes
 * are inherited from Register unchanged, so each call ends in the same ControlModbus request path,
 * with its connection check and exception mapping.
 */
namespace ModbusController
{
    internal class HoldingRegister : Register
    {
        /// <summary>
        /// Internal, so only code in this assembly, such as the ControlModbus constructor, creates
        /// it.
        /// </summary>
        internal HoldingRegister(ControlModbus controlModbus)
            : base(controlModbus)
        {
        }

        /// <summary>
        /// Each override only forwards; any conversion happens inside ControlModbus.
        /// </summary>
        public override byte ReadByte(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadByte_HoldingRegisters(slaveAddress, registerAddress);
        }

        public override short ReadInt16(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadInt16_HoldingRegisters(slaveAddress, registerAddress);
        }

        public override int ReadInt32(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadInt32_HoldingRegisters(slaveAddress, registerAddress);
        }

        public override sbyte ReadSByte(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadSByte_HoldingRegisters(slaveAddress, registerAddress);
        }

        public override ushort ReadUInt16(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadUInt16_HoldingRegisters(slaveAddress, registerAddress);
        }

        public override uint ReadUInt32(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadUInt32_HoldingRegisters(slaveAddress, registerAddress);
        }
    }
}

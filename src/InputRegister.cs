/*
 * Register view that sends every read to the input-register methods of ControlModbus. Writes fall
 * through to the Register base, which calls the same write methods as HoldingRegister.
 */
namespace ModbusController
{
    internal class InputRegister : Register
    {
        /// <summary>
        /// Created once per ControlModbus, in its constructor.
        /// </summary>
        internal InputRegister(ControlModbus controlModbus)
            : base(controlModbus)
        {
        }

        /// <summary>
        /// Forwards only; connection check, conversion and error mapping happen inside
        /// ControlModbus.
        /// </summary>
        public override byte ReadByte(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadByte_InputRegisters(slaveAddress, registerAddress);
        }

        public override short ReadInt16(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadInt16_InputRegisters(slaveAddress, registerAddress);
        }

        public override int ReadInt32(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadInt32_InputRegisters(slaveAddress, registerAddress);
        }

        public override sbyte ReadSByte(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadSByte_InputRegisters(slaveAddress, registerAddress);
        }

        public override ushort ReadUInt16(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadUInt16_InputRegisters(slaveAddress, registerAddress);
        }

        public override uint ReadUInt32(byte slaveAddress, ushort registerAddress)
        {
            return ControlModbus.ReadUInt32_InputRegisters(slaveAddress, registerAddress);
        }
    }
}

/*
 * Abstract typed API over one ControlModbus: subclasses choose which register table each read
 * uses. Writes share one implementation here that forwards to ControlModbus. The slave address and
 * register address pass through unchanged.
 */
namespace ModbusController
{
    public abstract class Register
    {
        /// <summary>
        /// Set once by the constructor; every read and write on the view goes through it.
        /// </summary>
        internal ControlModbus ControlModbus;

        /// <summary>
        /// Internal, so subclasses can only be defined inside this assembly.
        /// </summary>
        internal Register(ControlModbus controlModbus)
        {
            ControlModbus = controlModbus;
        }

        public abstract byte   ReadByte    (byte slaveAddress, ushort registerAddress);
        public abstract short  ReadInt16   (byte slaveAddress, ushort registerAddress);
        public abstract int    ReadInt32   (byte slaveAddress, ushort registerAddress);
        public abstract sbyte  ReadSByte   (byte slaveAddress, ushort registerAddress);
        public abstract ushort ReadUInt16  (byte slaveAddress, ushort registerAddress);
        public abstract uint   ReadUInt32  (byte slaveAddress, ushort registerAddress);

        /// <summary>
        /// Virtual but not overridden by HoldingRegister or InputRegister, so both views write
        /// through these methods.
        /// </summary>
        public virtual void    WriteByte   (byte slaveAddress, ushort registerAddress, byte   value) { ControlModbus.WriteByte   (slaveAddress, registerAddress, value); }
        public virtual void    WriteInt16  (byte slaveAddress, ushort registerAddress, short  value) { ControlModbus.WriteInt16  (slaveAddress, registerAddress, value); }
        public virtual void    WriteInt32  (byte slaveAddress, ushort registerAddress, int    value) { ControlModbus.WriteInt32  (slaveAddress, registerAddress, value); }
        public virtual void    WriteSByte  (byte slaveAddress, ushort registerAddress, sbyte  value) { ControlModbus.WriteSByte  (slaveAddress, registerAddress, value); }
        public virtual void    WriteUInt16 (byte slaveAddress, ushort registerAddress, ushort value) { ControlModbus.WriteUInt16 (slaveAddress, registerAddress, value); }
        public virtual void    WriteUInt32 (byte slaveAddress, ushort registerAddress, uint   value) { ControlModbus.WriteUInt32 (slaveAddress, registerAddress, value); }
    }
}

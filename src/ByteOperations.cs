/*
 * Converts between signed or unsigned integers and 16-bit Modbus register values by reinterpreting
 * bit patterns through base-2 strings. It also splits 32-bit values into two registers, high word
 * first, and joins them back; ControlModbus uses it for signed and 32-bit reads and writes.
 */
using System;

namespace ModbusController
{
    internal static class ByteOperations
    {
        public static ushort   Int16ToUInt16 (short value) { return Convert.ToUInt16(Convert.ToString(value, 2), 2); }
        public static ushort[] Int32ToTwoRegister(int signedValue) { return UInt32ToTwoRegister(Convert.ToUInt32(Convert.ToString(signedValue, 2), 2)); }
        /// <summary>
        /// The cast to short sign-extends first, so -1 becomes 0xFFFF, not 0x00FF.
        /// </summary>
        public static ushort   SByteToUInt16 (sbyte value) { return Convert.ToUInt16(Convert.ToString((short) value, 2), 2); }
        public static int      TwoRegisterToInt32 (ushort[] registers) { return Convert.ToInt32(Convert.ToString((long) TwoRegisterToUInt32(registers), 2), 2); }
        /// <summary>
        /// Example: [1, 2] gives 1 * 65536 + 2 = 65538; [65535, 65535] gives exactly uint.MaxValue.
        /// </summary>
        public static uint     TwoRegisterToUInt32 (ushort[] registers) { return Convert.ToUInt32(registers[0] * (ushort.MaxValue + 1u) + registers[1]); }
        public static short    UInt16ToInt16 (ushort value) { return Convert.ToInt16(Convert.ToString(value, 2), 2); }

        public static sbyte UInt16ToSByte (ushort value)
        {
            var bits = Convert.ToString(value, 2);
            // Above 127 only the low 8 bits are kept, so 255 gives -1 and 300 (100101100) gives
            // 00101100 = 44.
            if (value > sbyte.MaxValue) { bits = bits.Substring(bits.Length - 8); }
            return Convert.ToSByte(bits, 2);
        }

        public static ushort[] UInt32ToTwoRegister (uint value)
        {
            var returnValue = new ushort[2];
            if (value > ushort.MaxValue)
            {
                returnValue[0] = (ushort) (value/(ushort.MaxValue + 1));
                returnValue[1] = (ushort) (value%(ushort.MaxValue + 1));
                return returnValue;
            }

            returnValue[0] = 0;
            returnValue[1] = (ushort) value;
            return returnValue;
        }
    }
}

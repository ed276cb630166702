using System;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// Byte order swaps between the printer's big-endian values and the host's.
    /// </summary>
    internal static class Endian
    {
        public static UInt16 SwapUInt16(UInt16 value)
        {
            return (UInt16)((value >> 8) | (value << 8));
        }

        public static UInt32 SwapUInt32(UInt32 value)
        {
            return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
        }
    }
}

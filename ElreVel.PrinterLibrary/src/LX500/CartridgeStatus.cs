/*
 * Internal copy of the cartridge status flags in the LX500 namespace, with identical bit values.
 */
using System;

namespace ElreVel.PrinterLibrary.LX500
{
    [FlagsAttribute]
    enum CartridgeStatus : byte
    {
        PenInNoPen = 0x01,
        PenCapped = 0x02,
        PenInInstallPosition = 0x04,
        PenDetectedAndGood = 0x08,
        Busy = 0x10,

    }
}

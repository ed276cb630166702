/*
 * Internal LX500 system mode bits; unlike SystemModeFlags_IP60 and SystemModeFlags_LX610, it
 * defines SuppressAlignmentNeededFlag at 0x80.
 */
using System;

namespace ElreVel.PrinterLibrary.LX500
{
    [FlagsAttribute]
    enum SystemModeFlags : byte
    {
        /// <summary>
        /// Bits combine, e.g. 0x05 is CutterSystem plus EnableLidSwitch.
        /// </summary>
        CutterSystem = 0x01,
        NoUnpresentAfterCut = 0x02,
        EnableLidSwitch = 0x04,
        EnableEndOfRollDetection = 0x08,
        InitFeedOnPOR = 0x10,
        DoCutOnFirstTOFEdge = 0x20,
        DoExtendedPresentOnCoverOpen = 0x40,
        SuppressAlignmentNeededFlag = 0x80,
    }
}

/*
 * Names byte positions within a system page, one member per setting, from position 0 up to 32.
 */
namespace ElreVel.PrinterLibrary.LX500
{
    /// <summary>
    /// Values rise in steps of one or two, so TOFDistanceOffset (1 to 3) is followed by two bytes
    /// before the next member and UserTOFOffsetOffset (13 to 14) by one byte; the byte base keeps
    /// every value within 0 to 255.
    /// </summary>
    internal enum SystemPageOffset : byte
    {
        ReservedByteOffset = 0,
        TOFDistanceOffset = 1,
        HorizontalOffset = 3,
        PresentDistanceOffset = 5,
        CutterDistanceOffset = 7,
        PenChangePositionOffset = 9,
        HorizontalEdgeScanOffset = 11,
        UserTOFOffsetOffset = 13,
        UserHorzOffsetOffset = 14,
        UserPresentOffsetOffset = 15,
        UserCutterOffsetOffset = 16,
        PenCapTimerOffset = 17,
        PresentTimeOffset = 19,
        PenIdleMaintenanceTimerOffset = 20,
        FeedForwardSpeedLimitOffset = 21,
        FeedPrintSpeedLimitOffset = 22,
        FeedReverseSpeedLimit = 23,
        OEMIDForPensAllowedOffset = 24,
        NumLabelsForPresentOnCountOffset = 26,
        SystemModeControlOffset = 27,
        EndOfRollCheckDistanceOffset = 28,
        MaximumLabelLengthForTOFSearchOffset = 30,
        NumLabelsPerPenWipeOffset = 31,
        /// <summary>
        /// At 32, the highest value, it comes right after NumLabelsPerPenWipeOffset at 31.
        /// </summary>
        ReservedAreaOffset = 32
    }
}

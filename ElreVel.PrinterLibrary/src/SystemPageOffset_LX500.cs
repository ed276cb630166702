/*
 * Byte offsets into the LX500 system page; a gap of two marks a two-byte field, e.g.
 * TOFDistanceOffset 1 spans bytes 1 and 2, then HorizontalOffset starts at 3.
 */
namespace ElreVel.PrinterLibrary
{
	enum SystemPageOffset_LX500 : byte
	{
		ReservedByteOffset				= 0,
		TOFDistanceOffset				= 1,
		HorizontalOffset				= 3,
		PresentDistanceOffset			= 5,
		CutterDistanceOffset			= 7,
		PenChangePositionOffset			= 9,
		HorizontalEdgeScanOffset		= 11,
		/// <summary>
		/// Offsets 13 to 16 are one byte each, matching the sbyte user offsets.
		/// </summary>
		UserTOFOffsetOffset				= 13,
		UserHorzOffsetOffset			= 14,
		UserPresentOffsetOffset			= 15,
		UserCutterOffsetOffset			= 16,
		PenCapTimerOffset				= 17,
		PresentTimeOffset				= 19,
		PenIdleMaintenanceTimerOffset	= 20,
		FeedForwardSpeedLimitOffset		= 21,
		FeedPrintSpeedLimitOffset		= 22,
		FeedReverseSpeedLimit			= 23,
		OEMIDForPensAllowedOffset		= 24,
		NumLabelsForPresentOnCountOffset = 26,
		SystemModeControlOffset			= 27,
		EndOfRollCheckDistanceOffset	= 28,
		MaximumLabelLengthForTOFSearchOffset	= 30,
		NumLabelsPerPenWipeOffset		= 31,
		/// <summary>
		/// Follows NumLabelsPerPenWipeOffset at 31, which is one byte.
		/// </summary>
		ReservedAreaOffset				= 32
	}
}

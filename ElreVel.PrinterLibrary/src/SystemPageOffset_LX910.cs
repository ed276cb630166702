/*
 * Public LX910 system page offsets, equal in value to SystemPageOffset_LX500; a gap of two marks a
 * two-byte field, e.g. PenCapTimerOffset 17 spans bytes 17 and 18.
 */
namespace ElreVel.PrinterLibrary
{
	public enum SystemPageOffset_LX910 : byte
	{
		ReservedByteOffset						= 0,
		TOFDistanceOffset						= 1,
		HorizontalOffset						= 3,
		PresentDistanceOffset					= 5,
		CutterDistanceOffset					= 7,
		PenChangePositionOffset					= 9,
		HorizontalEdgeScanOffset				= 11,
		UserTOFOffsetOffset						= 13,
		UserHorzOffsetOffset					= 14,
		UserPresentOffsetOffset					= 15,
		UserCutterOffsetOffset					= 16,
		PenCapTimerOffset						= 17,
		PresentTimeOffset						= 19,
		PenIdleMaintenanceTimerOffset			= 20,
		FeedForwardSpeedLimitOffset				= 21,
		FeedPrintSpeedLimitOffset				= 22,
		FeedReverseSpeedLimit					= 23,
		/// <summary>
		/// Spans bytes 24 and 25, so NumLabelsForPresentOnCountOffset begins at 26.
		/// </summary>
		OEMIDForPensAllowedOffset				= 24,
		NumLabelsForPresentOnCountOffset		= 26,
		SystemModeControlOffset					= 27,
		/// <summary>
		/// Spans bytes 28 and 29 before the one-byte field at 30.
		/// </summary>
		EndOfRollCheckDistanceOffset			= 28,
		MaximumLabelLengthForTOFSearchOffset	= 30,
		NumLabelsPerPenWipeOffset				= 31,
		ReservedAreaOffset						= 32
	}
}

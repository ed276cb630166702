/*
 * Public mode bits for the LX500 with the same values as the internal LX500.SystemModeFlags, so a
 * cast between them keeps each bit.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
	public enum SystemModeFlags_LX500 : byte
	{
		CutterSystem					= 0x01,
		NoUnpresentAfterCut				= 0x02,
		EnableLidSwitch					= 0x04,
		EnableEndOfRollDetection		= 0x08,
		InitFeedOnPOR					= 0x10,
		DoCutOnFirstTOFEdge				= 0x20,
		DoExtendedPresentOnCoverOpen	= 0x40,
		// this flag is not in system memory
		SuppressAlignmentNeededFlag 	= 0x80,
	}
}

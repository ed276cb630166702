/*
 * Internal bit flags for the IP60 system mode byte; 0x80 has no name here, unlike
 * SystemModeFlags_LX500.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
	enum SystemModeFlags_IP60 : byte
	{
		CutterSystem					= 0x01,
		NoUnpresentAfterCut				= 0x02,
		EnableLidSwitch					= 0x04,
		EnableEndOfRollDetection		= 0x08,
		InitFeedOnPOR					= 0x10,
		DoCutOnFirstTOFEdge				= 0x20,
		DoExtendedPresentOnCoverOpen	= 0x40,
	}
}

/*
 * Bit flags for the LX610 media status byte; 0x08 has no name, so 0x03 means PaperIn and
 * PaperAtTOF.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
	enum MediaStatus_LX610 : byte
	{
		PaperIn				= 0x01,
		PaperAtTOF			= 0x02,
		TOFCalibrated		= 0x04,
		PastPORHandling		= 0x10,
		LabelEdgeFound		= 0x20,
		TOFBusy				= 0x40,		// means feed in progress
		PaperPresented		= 0x80,
	}
}

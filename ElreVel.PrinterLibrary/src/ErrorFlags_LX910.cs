/*
 * Bit flags for the LX910 16-bit error word; it shares many names with ErrorFlags_LX500 but adds
 * PaperJam and FeedServoError.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
	public enum ErrorFlags_LX910 : int
	{
		None						= 0x00,
		// Error Flags Low Byte
		PaperOut					= 0x0001,
		InkLow						= 0x0002,
		/// <summary>
		/// PenTypeError is 0x0004 here but 0x0040 in ErrorFlags_LX500, so decode a word only with
		/// the enum for its model.
		/// </summary>
		PenTypeError				= 0x0004,
		LifterSystemError			= 0x0008,
		TofEdgeSensingError			= 0x0010,
		PaperJam					= 0x0020,
		CarrierStall				= 0x0040,
		FeedStall					= 0x0080,
		// Error Flags High Byte
		CarrierServoError			= 0x0100,
		FeedServoError				= 0x0200,
		BufferOverrunError			= 0x0400,
		PenDataError				= 0x0800,
		PrintImageOutOfBounds		= 0x1000,
		AmbientTempOutOfRange		= 0x2000,
		PenShort					= 0x4000,
		ModelNumberError			= 0x8000
	}
}

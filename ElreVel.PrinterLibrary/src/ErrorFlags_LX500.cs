/*
 * Internal bit flags for the LX500 16-bit error word: low byte 0x0001 to 0x0080, high byte 0x0100
 * to 0x8000; None means no bit is set.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
	enum ErrorFlags_LX500 : int
	{
		None						= 0x00,
		// Error Flags Low Byte
		PaperOut					= 0x0001,
		InkLow						= 0x0002,
		/// <summary>
		/// Bit positions differ from ErrorFlags_LX910, e.g. TofEdgeSensingError is 0x0004 here but
		/// 0x0010 there.
		/// </summary>
		TofEdgeSensingError			= 0x0004,
		LifterSystemError			= 0x0008,
		CarrierStall				= 0x0010,
		CoverIsOpen					= 0x0020,
		PenTypeError				= 0x0040,
		FeedStall					= 0x0080,
		// Error Flags High Byte
		CarrierServoError			= 0x0100,
		NotUsedErrorBit				= 0x0200,
		PenDataError				= 0x0400,
		PrintImageOutOfBounds		= 0x0800,
		AmbientTempOutOfRange		= 0x1000,
		PenShort					= 0x2000,
		ModelNumberError			= 0x4000,
		BufferOverrunError			= 0x8000,	
	}
}

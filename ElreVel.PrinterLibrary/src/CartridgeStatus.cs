/*
 * Bit flags for the cartridge status byte; several can be set together, e.g. 0x0A is PenCapped
 * plus PenDetectedAndGood.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
    public enum CartridgeStatus : byte
	{
		PenInNoPen		= 0x01,
		PenCapped		= 0x02,
		PenInInstallPosition = 0x04,
		PenDetectedAndGood	= 0x08,
		Busy		= 0x10
	}
}

/*
 * Present and cut bits that combine, e.g. 0x82 is EnableCutter with PresentBetweenEveryLabel;
 * NoChange, 0xFF, has the same value as all eight bits set.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	[FlagsAttribute]
	public enum PresentMode : byte
	{
		NonPresentMode					= 0x00,
		PresentAfterNoActivity			= 0x01,
		PresentBetweenEveryLabel		= 0x02,
		CutAfterEveryPrintNoPresent		= 0x04,
		WaitForFeedButtonAfterPresent	= 0x08,
		PresentOnFeedButtonPressed		= 0x10,
		FeedLengthOfLabelAfterPresent	= 0x20,
		PresentOnCount					= 0x40,
		EnableCutter					= 0x80,
		NoChange						= 0xFF,
	}
}

/*
 * Printer state values 0 to 5; these are single values, not flags.
 */
namespace ElreVel.PrinterLibrary
{
	public enum SystemStatus
	{
		Idle			= 0x0,
		Busy			= 0x1,
		Printing		= 0x2,
		Paused			= 0x3,
		PowerUpCycle	= 0x4,
		Unknown			= 0x05
	}
}

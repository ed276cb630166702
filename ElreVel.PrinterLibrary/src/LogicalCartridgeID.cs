namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// Byte IDs reported by the device; these are separate from CartridgeType.
    /// </summary>
    public enum LogicalCartridgeID : byte
	{
		CartridgeLotusBW						= 0x34,		// as a string, = '4';
		CartridgeRushmoreBW						= 0x3F,		// as a string, = '?';
		CartridgeLotusColor						= 0x54,		// as a string, = 'T';
		CartridgeDXLColor						= 0x56,		// as a string, = 'V';
		CartridgeLotusGalrotraPigmentColor	= 0x58,		// as a string, = 'X';
		CartridgeLotusPigmentDXL				= 0x59,		// as a string, = 'Y';
		CartridgeRushmoreColor					= 0x5F,		// as a string, = '_';
		/// <summary>
		/// Values are not contiguous, so do not iterate over a range.
		/// </summary>
		CartridgeJunoColor						= 0x64,		// as a string, = 'd';
	};

}

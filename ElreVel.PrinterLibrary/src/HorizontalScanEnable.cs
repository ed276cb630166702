/*
 * Byte values for horizontal scanning: 0 off, 1 on, 0xFF NoChange.
 */
namespace ElreVel.PrinterLibrary
{
    public enum HorizontalScanEnable : byte
    {
        NotEnabled = 0x00,
        EnabledScan = 0x01,
        NoChange = 0xFF
    }
}

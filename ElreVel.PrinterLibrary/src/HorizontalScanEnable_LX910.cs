/*
 * Same byte values as HorizontalScanEnable, kept as a separate LX910 type.
 */
namespace ElreVel.PrinterLibrary
{
    public enum HorizontalScanEnable_LX910 : byte
    {
        NotEnabled = 0x00,
        EnabledScan = 0x01,
        NoChange = 0xFF,
    }
}

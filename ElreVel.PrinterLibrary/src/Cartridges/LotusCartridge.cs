/*
 * Sets Lotus cost and a spit capacity of 1444 million.
 */
namespace ElreVel.PrinterLibrary.Cartridges
{
    public class LotusCartridge : Cartridge
    {
        public static int LowInkMillionSpitsColor = 1444;
        public LotusCartridge()
        {
            // The UL suffix keeps 1444 × 1,000,000 = 1,444,000,000 in unsigned long arithmetic.
            MaxSpitCount = 1444 * 1000000UL;
            CartridgeCost = 54.95;
        }
    }
}

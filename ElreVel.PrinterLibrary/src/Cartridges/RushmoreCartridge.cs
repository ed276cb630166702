/*
 * Sets Rushmore cost and a spit capacity of 463 million.
 */
namespace ElreVel.PrinterLibrary.Cartridges
{
    public class RushmoreCartridge : Cartridge
    {
        public static int LowInkMillionSpitsColor = 463;

        public RushmoreCartridge()
        {
            CartridgeCost = 54.95;
            // The UL suffix keeps 463 × 1,000,000 = 463,000,000 in unsigned long arithmetic.
            MaxSpitCount = 463 * 1000000UL;
        }
    }
}

/*
 * Sets Juno cost and a capacity of 3,500,000,000 spits on construction.
 */
namespace ElreVel.PrinterLibrary.Cartridges
{
    public class JunoCartridge : Cartridge
    {

        public JunoCartridge()
        {
            CartridgeCost = 54.95;
            MaxSpitCount = 3500000000;
        }
    }
}

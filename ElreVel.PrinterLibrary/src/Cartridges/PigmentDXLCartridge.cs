/*
 * Sets Pigment DXL cost to 55 and capacity to 2,250,000,000 spits on construction.
 */
namespace ElreVel.PrinterLibrary.Cartridges
{
    public class PigmentDXLCartridge : Cartridge
    {
        public PigmentDXLCartridge()
        {
            CartridgeCost = 55;
            MaxSpitCount = 2250000000;
        }
    }
}

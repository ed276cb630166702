/*
 * Sets DXL cost and a capacity of 2,455,000,000 spits on construction.
 */
namespace ElreVel.PrinterLibrary.Cartridges
{
    public class DXLCartridge : Cartridge
    {
        public DXLCartridge()
        {
            CartridgeCost = 67.95;
            MaxSpitCount = 2455000000;
        }
    }
}

/*
 * Cartridge kinds; CartridgeFactory.FromBrand returns null for Unknown and None, and an object for
 * each other kind.
 */
namespace ElreVel.PrinterLibrary
{
    public enum CartridgeType
    {
        Unknown = 0,
        None = 1,
        Rushmore = 2,
        Lotus = 3,
        DXL = 4,
        PigmentDXL = 5,
        Juno = 6
    }
}

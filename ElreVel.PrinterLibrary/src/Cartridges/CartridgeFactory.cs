/*
 * Turns a CartridgeType into a new cartridge object whose constructor sets its cost and maximum
 * spit count, or null when no kind matches.
 */
using ElreVel.PrinterLibrary;

namespace ElreVel.PrinterLibrary.Cartridges
{
    public static class CartridgeFactory
    {
        /// <summary>
        /// Each call returns a fresh instance, so callers must test for null before use.
        /// </summary>
        public static Cartridge FromBrand(CartridgeType brand)
        {
            switch (brand)
            {
                case CartridgeType.Unknown:
                case CartridgeType.None:
                    return null;
                case CartridgeType.Juno:
                    return new JunoCartridge();
                case CartridgeType.Lotus:
                    return new LotusCartridge();
                case CartridgeType.Rushmore:
                    return new RushmoreCartridge();
                case CartridgeType.DXL:
                    return new DXLCartridge();
                case CartridgeType.PigmentDXL:
                    return new PigmentDXLCartridge();
                // Reached only by values cast from numbers outside the enum, such as
                // (CartridgeType)9, which also yield null.
                default:
                    return null;
            }
        }
    }
}

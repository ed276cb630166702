namespace ElreVel.PrinterLibrary.Cartridges
{
    /// <summary>
    /// Base of the cartridge models: the price of one cartridge and the spits it holds.
    /// </summary>
    public class Cartridge
    {
        public double CartridgeCost { get; protected set; }
        public ulong MaxSpitCount { get; protected set; }
    }
}

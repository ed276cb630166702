namespace LX500_StatusMon
{
    /// <summary>
    /// The procedures of the cartridge tab another tab can ask for.
    /// </summary>
    public enum UserInstruction
    {
        ChangeCartridge,
        Align
    }

    public delegate void GotoUserInstruction(UserInstruction instruction);
}

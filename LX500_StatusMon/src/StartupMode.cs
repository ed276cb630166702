namespace LX500_StatusMon
{
    public enum StartupMode
    {
        Normal,
        /// <summary>
        /// Started by the installer: the cartridge tab runs the first-time setup.
        /// </summary>
        FirstInstall
    }
}

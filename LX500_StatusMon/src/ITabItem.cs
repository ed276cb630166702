namespace LX500_StatusMon
{
    /// <summary>
    /// A tab of the main window.
    /// </summary>
    public interface ITabItem
    {
        /// <summary>
        /// False while the tab is busy with something the error tab must not interrupt.
        /// </summary>
        bool AllowErrorHandling();

        void UpdateStrings();
    }
}

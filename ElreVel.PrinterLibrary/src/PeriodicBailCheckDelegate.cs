/*
 * Callback with no arguments that returns bool; WaitForCartridgeStatus takes it as periodicCheck.
 */
namespace ElreVel.PrinterLibrary
{
    public delegate bool PeriodicBailCheckDelegate();
}

/*
 * Byte values for the TOF sensor mode passed to SetTOFSensorType; 0xFF is NoChange.
 */
namespace ElreVel.PrinterLibrary
{
    public enum TOFSensorTypeSelect : byte
    {
        ThroughMode=0x00,
        ReflectiveMode = 0x01,
        ContinuousMode = 0x02,
        NoChange = 0xFF
    }
}

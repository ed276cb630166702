/*
 * Single error codes rather than flags; ILX500Printer.ShowErrorWithPriority returns one of these.
 */
namespace ElreVel.PrinterLibrary
{
    public enum LX500Error
    {
        None=0,
        Unknown=1,
        NoPrinter=2,
        NoStatus=3,
        NoCartridge=4,
        // RFID related Errors
        AlignmentNeeded = 5,
        NoTags=6,
        MultipleTags=7,
        ProgrammingFailed=8,
        ModuleNotConnected = 9,
        TagLocked = 10,
        WriteAddressError = 11,
        // General Printer System Errors
        PaperOut=12,
        InkLow=13,
        TofEdgeSensingError=14,
        LifterSystemError=15,
        CarrierStall=16,
        CoverIsOpen=17,
        PenTypeError=18,
        FeedStall=19,
        CarrierServoError=20,
        NotUsedErrorBit=21,
        PenDataError=22,
        PrintImageOutOfBounds=23,
        AmbientTempOutOfRange=24,
        PenShort=25,
        ModelNumberError=26,
        BufferOverrunError=27
    }
}

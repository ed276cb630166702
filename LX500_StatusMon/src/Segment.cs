namespace LX500_StatusMon
{
    /// <summary>
    /// Memory banks of a Gen2 RFID tag, numbered as the driver sends them and as the bank
    /// number of RFIDCmd's HEX(bank:start,count) commands.
    /// </summary>
    public enum Segment
    {
        Reserved = 0,
        EPC = 1,
        TID = 2,
        User = 3,
    }
}

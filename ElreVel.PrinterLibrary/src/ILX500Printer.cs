using System;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// LX500-family printer: adds media, cartridge, offset, error and maintenance members to the
    /// base printer interface.
    /// </summary>
    public interface ILX500Printer : ITorlafenPrinter
    {
        string DeviceSerialNumber { get; }

        // additional public parameters relevant to LX500 models
        UInt32 TotalPageCount { get; }
        bool HasRFID		{ get;}
        int SecondsBetweenSpits { get;}
        int LabelsBetweenWipes { get;}
        bool PaperIsIn		{ get;}
        bool PaperIsAtTOF	{get;}
        bool PaperIsAtPresent	{get;}
        bool PaperIsAtRFID	{get;}
        Int16 RFIDAntennaOffset{get;}
        Int16 RFIDAntennaDistance		{get;}
        Int16 RFIDAntennaPosition	{get;}
        
        SystemStatus PrinterStatus {get;}
        CartridgeType CartridgeInstalled {get;}
        bool IsCartridgeInstalled {get;}
        bool IsCartridgeLotus		{get;}
        bool IsCartridgeDXL		{get;}
        bool IsCartridgePigmentDXL		{get;}
        bool IsCartridgeRushmore		{get;}
        bool IsPostLowInkCartridgeChange {get;}
        bool IsAlignmentNeeded {get;}

        bool IsPrinterGoingToReset {get;}
        TOFSensorTypeSelect TOFSensorMode		{ get;}
        PresentMode PresentMode				{ get;}
        /// <summary>
        /// Signed offsets range from -128 to 127.
        /// </summary>
        SByte UserTOFOffset				{get;} // 0 is the factory default
        SByte UserHorzOffset {get;} // 0 is the factory default
        SByte UserPresentOffset			{ get; }  			// 0 is the factory default  note that lifting the door may affect the present of the first label (it takes away its feeds)
        SByte UserCutterOffset			{ get; }			// 0 is the factory default
        bool IsCutterModel		{ get;}
        Byte PresentCount		{ get;}
        bool SuppressAlignmentNeeded {get;}
        
        bool HasErrors {get;}
        bool PaperOutError 	{ get;}
        bool InkLowError		{ get;}
        bool TofEdgeSensingError {get;}
        bool LifterSystemError { get;}
        bool CarrierStall 		{ get;  }
        bool CoverIsOpen 		{ get; }
        bool PenTypeError 		{ get; }
        bool FeedStall{ get; }
        bool CarrierServoError		{ get;}
        bool NotUsedErrorBit		{ get;}
        bool PenDataError 	{ get;}
        bool PrintImageOutOfBounds			{get;}
        bool AmbientTempOutOfRange		{ get;}
        bool PenShort {get; }
        bool ModelNumberError {get;}
        bool BufferOverrunError {get; }

        /// <summary>
        /// Returns a single error even when several flags are set, chosen by priority.
        /// </summary>
        LX500Error ShowErrorWithPriority();

        //***********************************
        // SETTING TEST MODE
        //***********************************

        bool SetTOFSensorType( TOFSensorTypeSelect tofSensorSelect);
        bool SetPresentMode(	PresentMode presentMode);
        

        // this has no need for checking existing state, so there is no GET alternative.
        bool SetNumberOfLabelsForPresentOnCount ( int count );

        bool SetLabelsPerWipe(int newLabelsPerWipe);
        bool SetPenIdleMaintenanceTimer(int SecondsBetweenSpit);

        bool SetOffsets(SByte TOFOffset, SByte HorzOffset, SByte PresentOffset, SByte CutterOffset	);

        //***********************************
        // Actual UI command Calls
        //***********************************
        bool ResetToFactoryDefaults();


        bool AlignPrinter();
        bool CleanPrinter();

        /// <summary>
        /// Polls until the given bits are set, or cleared when fCheckBitsSet is false;
        /// periodicCheck can end the wait early.
        /// </summary>
        bool WaitForCartridgeStatus( PeriodicBailCheckDelegate periodicCheck, CartridgeStatus desiredStatusBits, int timeoutSeconds, bool fCheckBitsSet = true);

        bool FeedPaper();
        bool LeftEdgeScanEveryXLabels( int numLabels);
        /// <summary>
        /// Timeout is in seconds, 60 by default.
        /// </summary>
        bool MonitorForBusyCompletion(int timeoutSeconds = 60);
        bool SendRejectPrint();
        /// <summary>
        /// Timeout is in seconds, 20 by default.
        /// </summary>
        bool WaitForPrinterIdle(int timeoutSeconds = 20);			// wait for printer to make it into "busy"
        bool SendOffsetPrint();

        bool SetSuppressAlignmentNeeded(bool fSuppressAlignmentNeeded);
        /// <summary>
        /// Signed step count, so the tag can move in either direction.
        /// </summary>
        bool MoveTag(Int16 steps);
        
    }
}

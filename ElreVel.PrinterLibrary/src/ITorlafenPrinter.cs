/*
 * Common contract for a printer in this library: USB and firmware identity, status and error
 * state, cartridge and spit counts, USB serial number handling, system page writes, and print
 * queue control. Most members are read-only getters; only Statistics has a setter.
 */
using System;
using ElreVel.PrinterLibrary.Cartridges;
using ElreVel.PrinterLibrary.Statistics;

namespace ElreVel.PrinterLibrary
{
	public interface ITorlafenPrinter
	{
        event EventHandler StatusChanged;

        PrinterStatistics Statistics { get; set; }
		string PrinterName { get;}
		string VID {get;}
		string PID {get;}
		string USBSerialNumber { get;}
		string DriverName		{get;}
		string FirmwareVersion {get;}
		string FirmwareDate {get;}
		int PgaVersion		{get;}
		// Printer State & Status
		bool GetStatus(bool Notify = true, bool FixEndian = true);
        bool LastStatusValid { get; }
		SystemStatus PrinterStatus { get;}
		bool PrinterOffline { get;}
		bool IsPrinting { get; }
		bool HasErrors { get;}
		/// <summary>
		/// Typed as the Cartridge base class, so the value can be any subclass such as
		/// LotusCartridge.
		/// </summary>
		Cartridge Cartridge { get;}
        double InkPercent {get;}		
		/// <summary>
		/// Unsigned long, the same type as the MaxSpitCount values set by the cartridge classes.
		/// </summary>
		ulong SpitsRemaining {get;}
		ulong CyanSpitsUsed {get;}
		ulong MagentaSpitsUsed {get;}
		ulong YellowSpitsUsed {get;}

        /// <summary>
        /// The serial number is exposed as a string, but the check, set and generate members take
        /// or return int.
        /// </summary>
        bool USBSerialValueInRange(int value);
		bool SerialNumberInUse(string value);
		bool SerialNumberInUse(int value);

		bool SetUsbSerialNumber(int value);
		int GenerateNewSerialNumber();

        // these are the basic values that are stored
		bool SetSystemPageValue(byte offset, byte value);
		/// <summary>
		/// The byte and Int16 overloads let a one-byte field or a two-byte field be written at the
		/// same kind of offset, like those in the SystemPageOffset enums.
		/// </summary>
		bool SetSystemPageValue(byte offset, Int16 value);

		void PrintRawFile(string fileLocation,string jobName = "");
		void SendBytesToPrinter(IntPtr pBytes, int dwCount, string jobName = "");

        int GetNumberOfPrintJobs();
        /// <summary>
        /// This overload also hands back a count of user jobs through numberOfUserJobs.
        /// </summary>
        int GetNumberOfPrintJobs(ref int numberOfUserJobs);

        string GetNameOfCurrentJob();
        bool IsJobsInQueue();

        int JobsInQueue {get;}

        void CancelAllPrintJobs();
        /// <summary>
        /// UInt32, the same width as the uint TotalPrints field in the status structs.
        /// </summary>
        UInt32 TotalPrints { get; }
	}

}

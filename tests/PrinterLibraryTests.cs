/*
 * Exercises LX500Printer by printer name: status decoding, error priority, setters, paper moves,
 * cartridge waits, RFID commands, the print queue, serial numbers and the print header. Stub
 * settings change what the next status read reports, and each test first sets the Stub's reset
 * key. Most assertions follow a GetStatus call, since the properties reflect the last status read.
 * A second printer created later reads back values the first one wrote.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ElreVel.PrinterLibrary;
using ElreVel.PrinterLibrary.Cartridges;
using Xunit;

namespace LX500_StatusMon.Tests
{
    /// <summary>
    /// LX500Printer created by printer name against the spooler and printer stand-in.
    /// </summary>
    [Collection("Printer")]
    public class PrinterLibraryTests
    {
        /// <summary>
        /// Fails at once when the first status read does not succeed, so later assertions never run
        /// on a printer without a valid status.
        /// </summary>
        private LX500Printer Printer()
        {
            var printer = new LX500Printer("LX500");
            Assert.True(printer.GetStatus(false));
            return printer;
        }

        [Fact]
        public void StatusRecordDecodesPaperInkAndCartridge()
        {
            Stub.Set("reset", "");
            Stub.Set("firmware", "2.1.0.7");
            var printer = new LX500Printer("LX500");
            int changes = 0;
            printer.StatusChanged += (s, e) => changes++;
            Assert.True(printer.GetStatus());
            printer.GetStatus(false);
            // Over the two reads only one StatusChanged event arrives.
            Assert.Equal(1, changes);
            Assert.True(printer.LastStatusValid);
            Assert.False(printer.PrinterOffline);
            Assert.Equal(SystemStatus.Idle, printer.PrinterStatus);
            Assert.Equal("2.1.0.7", printer.FirmwareVersion);
            Assert.True(printer.PaperIsIn && printer.PaperIsAtTOF);
            Assert.False(printer.PaperIsAtRFID || printer.PaperIsAtPresent);
            Assert.Equal(CartridgeType.Lotus, printer.CartridgeInstalled);
            Assert.IsType<LotusCartridge>(printer.Cartridge);
            Assert.Equal(100.0, printer.InkPercent);

            // 100 labels use 200M cyan, 100M magenta, 50M yellow spits: the cyan decides.
            Stub.Set("job", "Labels,100");
            printer.GetStatus(false);
            Assert.Equal(100u, printer.TotalPrints);
            // Ink left follows the most used colour: 200M cyan spits of the 1444M a Lotus colour
            // holds leaves 100 × 1244 / 1444 ≈ 86.15 percent.
            Assert.Equal(100.0 * (1444 - 200) / 1444, printer.InkPercent, 6);
            printer.GetStatus(false, false);
            // With false as the second argument, TotalPrints comes back as 100 with its four bytes
            // swapped.
            Assert.Equal(Endian.SwapUInt32(100u), printer.TotalPrints);

            // A new cartridge restarts the spit count and needs an alignment.
            Stub.Set("cartridge", ((int)CartridgeType.DXL).ToString());
            printer.GetStatus(false);
            Assert.True(printer.IsCartridgeDXL);
            Assert.Equal(100.0, printer.InkPercent);
            Assert.True(printer.IsAlignmentNeeded);

            Stub.Set("paper", "0");
            printer.GetStatus(false);
            Assert.False(printer.PaperIsIn);
            Assert.True(printer.PaperOutError);
        }

        [Fact]
        public void ErrorsAreShownOneAtATimeByPriority()
        {
            Stub.Set("reset", "");
            var printer = Printer();
            Assert.Equal(LX500Error.None, printer.ShowErrorWithPriority());
            Assert.False(printer.HasErrors);

            Stub.Set("alignment", "1");
            Stub.Set("error", "19");    // PaperOut | InkLow | CarrierStall
            // Errors show one at a time: CarrierStall before PaperOut before InkLow, and
            // AlignmentNeeded, set only by the alignment key with no error bit, comes last.
            printer.GetStatus(false);
            Assert.True(printer.HasErrors);
            Assert.Equal(LX500Error.CarrierStall, printer.ShowErrorWithPriority());
            Stub.Set("error", "3");
            printer.GetStatus(false);
            Assert.Equal(LX500Error.PaperOut, printer.ShowErrorWithPriority());
            Stub.Set("error", "2");
            printer.GetStatus(false);
            Assert.Equal(LX500Error.InkLow, printer.ShowErrorWithPriority());
            Stub.Set("error", "0");
            printer.GetStatus(false);
            Assert.Equal(LX500Error.AlignmentNeeded, printer.ShowErrorWithPriority());
            Assert.True(printer.HasErrors);
            Assert.True(printer.SetSuppressAlignmentNeeded(true));
            // Suppressing AlignmentNeeded removes it from both ShowErrorWithPriority and
            // HasErrors.
            Assert.Equal(LX500Error.None, printer.ShowErrorWithPriority());
            Assert.False(printer.HasErrors);

            // A cartridge taken out with the cover closed: no error bit, yet the error page shows.
            Stub.Set("cartridge", ((int)CartridgeType.None).ToString());
            printer.GetStatus(false);
            Assert.Equal(LX500Error.NoCartridge, printer.ShowErrorWithPriority());
            // NoCartridge shows with no error bit set, HasErrors agrees through the interface too,
            // and it stays the shown error after the cover opens.
            Assert.True(((ILX500Printer)printer).HasErrors);
            Stub.Set("cover", "1");
            printer.GetStatus(false);
            Assert.Equal(LX500Error.NoCartridge, printer.ShowErrorWithPriority());
            // NoTags counts as an RFID error and PaperOut does not.
            Assert.True(LX500Printer.IsRFIDError(LX500Error.NoTags));
            Assert.False(LX500Printer.IsRFIDError(LX500Error.PaperOut));
        }

        [Fact]
        public void SettersRoundTripThroughTheStatusRecord()
        {
            Stub.Set("reset", "");
            var printer = Printer();
            Assert.True(printer.SetLabelsPerWipe(7));
            Assert.True(printer.SetPenIdleMaintenanceTimer(15));
            // Of the four offsets, the first, second and fourth are read back as the TOF,
            // horizontal and cutter offsets.
            Assert.True(printer.SetOffsets(-3, 2, 0, 5));
            Assert.True(printer.SetPresentMode(PresentMode.PresentBetweenEveryLabel));
            Assert.True(printer.SetTOFSensorType(TOFSensorTypeSelect.ContinuousMode));

            // A new printer object reads the same values, so they come from the printer, not from
            // the object that set them.
            var again = Printer();
            Assert.Equal(7, again.LabelsBetweenWipes);
            Assert.Equal(15, again.SecondsBetweenSpits);
            Assert.Equal(-3, again.UserTOFOffset);
            Assert.Equal(2, again.UserHorzOffset);
            Assert.Equal(5, again.UserCutterOffset);
            Assert.Equal(PresentMode.PresentBetweenEveryLabel, again.PresentMode);
            Assert.Equal(TOFSensorTypeSelect.ContinuousMode, again.TOFSensorMode);

            // Factory defaults put the TOF offset back to 0.
            Assert.True(printer.ResetToFactoryDefaults());
            Assert.Equal(0, printer.UserTOFOffset);
        }

        [Fact]
        public void FeedAndMoveToRFIDLeaveTheStatusCurrent()
        {
            Stub.Set("reset", "");
            var printer = Printer();
            // The tag value shows whether a move reached a new label: moving to the RFID position
            // keeps it, a feed changes it.
            string tag = Stub.Get("tag");

            Assert.True(printer.MoveToRFIDRead());
            Assert.Equal(SystemStatus.Idle, printer.PrinterStatus);
            Assert.True(printer.PaperIsAtRFID);
            Assert.False(printer.PaperIsAtTOF);
            Assert.Equal(tag, Stub.Get("tag"));

            Assert.True(printer.FeedPaper());
            Assert.Equal(SystemStatus.Idle, printer.PrinterStatus);
            Assert.True(printer.PaperIsAtTOF);
            Assert.False(printer.PaperIsAtRFID);
            Assert.NotEqual(tag, Stub.Get("tag"));
        }

        [Fact]
        public void CartridgeWaitEndsOnStatusOrWhenAskedToStop()
        {
            Stub.Set("reset", "");
            var printer = Printer();
            Stub.Set("cover", "1");
            var watch = Stopwatch.StartNew();
            // A stop function returning true ends the wait with false; with the cover open the
            // install position is met at once, and all three waits together finish in under two
            // seconds.
            Assert.False(printer.WaitForCartridgeStatus(() => true, CartridgeStatus.PenDetectedAndGood, 10));
            Assert.True(printer.WaitForCartridgeStatus(null, CartridgeStatus.PenInInstallPosition, 10));
            Stub.Set("cover", "0");
            Assert.True(printer.WaitForCartridgeStatus(null, CartridgeStatus.PenInInstallPosition, 10, false));
            Assert.True(watch.Elapsed.TotalSeconds < 2);
        }

        [Fact]
        public void RFIDCommandsGetTheModuleReply()
        {
            Stub.Set("reset", "");
            var printer = Printer();
            string response = "";
            Assert.True(printer.RFIDCmd("READ", "OK>", ref response, 3, 10));
            // The reply holds the prompt, the echoed command, the tag with an H prefix and the
            // closing prompt, joined by CRLF.
            Assert.Equal("OK>\r\nREAD\r\nH" + Stub.Get("tag") + "\r\n\r\nOK>", response);

            Assert.True(printer.RFIDCmd("WRITE EPCID= H3000AABBCCDD", "OK>", ref response, 3, 10));
            Assert.Contains("WROK", response);
            // A WRITE stores the EPC without its H prefix as the tag.
            Assert.Equal("3000AABBCCDD", Stub.Get("tag"));

            Assert.True(printer.RFIDCmd("ATTRIBUTE FIELDSTRENGTH=25DB,25DB", "OK>", ref response, 3, 10));
            Assert.True(printer.RFIDCmd("ATTRIBUTE FIELDSTRENGTH", "OK>", ref response, 3, 10));
            Assert.Contains("FIELDSTRENGTH=25DB,25DB", response);

            Stub.Set("tags", "2");
            Assert.True(printer.RFIDCmd("WRITE EPCID= H3000", "OK>", ref response, 3, 10));
            // With the tags key set to 2 a write returns no WROK, and ReadRFIDData returns an
            // empty string.
            Assert.DoesNotContain("WROK", response);
            Assert.Equal("", printer.ReadRFIDData("OK>", 1, 10));
        }

        [Fact]
        public void QueueCountsUserJobsAndCancelsAll()
        {
            Stub.Set("reset", "");
            var printer = Printer();
            Stub.Set("error", "32");    // cover open: jobs are held
            Stub.Set("job", "Invoice,2");
            Stub.Set("job", "Labels,1");
            printer.SendRFIDToPrinterQueue("3000BEEF", 1);
            int userJobs = 0;
            // The RFID job counts among the three jobs but not among the two user jobs; the
            // current job is the first user job queued.
            Assert.Equal(3, printer.GetNumberOfPrintJobs(ref userJobs));
            Assert.Equal(2, userJobs);
            Assert.Equal(3, PrintHelper.GetNumberOfPrintJobs("LX500", ref userJobs));
            Assert.Equal("Invoice", printer.GetNameOfCurrentJob());

            printer.CancelAllPrintJobs();
            Assert.False(printer.IsJobsInQueue());

            printer.SendRFIDToPrinterQueue("3000BEEF", 1);
            Stub.Set("error", "0");
            // Once the error clears the queued RFID job runs, the queue empties and the tag starts
            // with the written EPC.
            Assert.Equal(0, printer.JobsInQueue);
            Assert.Equal("3000BEEF", Stub.Get("tag").Substring(0, 8));
        }

        [Fact]
        public void SerialNumbersAreCheckedAgainstOtherPrinters()
        {
            Stub.Set("reset", "");
            // Two other printers are listed with serials 2 and 3, which SerialNumberInUse finds
            // given as a number or as four-digit text.
            Stub.Set("printer", "LX500 (Copy 1),2");
            Stub.Set("printer", "LX500 (Copy 2),3");
            var printer = Printer();
            // 0 and 1000 fall outside the range and 999 inside.
            Assert.False(printer.USBSerialValueInRange(0));
            Assert.True(printer.USBSerialValueInRange(999));
            Assert.False(printer.USBSerialValueInRange(1000));
            Assert.True(printer.SerialNumberInUse(3));
            Assert.True(printer.SerialNumberInUse("0002"));
            Assert.False(printer.SerialNumberInUse(1));     // its own

            int generated = printer.GenerateNewSerialNumber();
            // With 1, 2 and 3 taken the generated serial is 4, stored as "0004"; setting 1000 is
            // refused.
            Assert.Equal(4, generated);
            Assert.True(printer.SetUsbSerialNumber(generated));
            Assert.Equal("0004", printer.USBSerialNumber);
            Assert.False(printer.SetUsbSerialNumber(1000));
        }

        [Fact]
        public void PrintHeaderIs32BytesWithChecksum()
        {
            byte[] bytes = new LX500PrintHeader(PresentMode.PresentOnCount).ToArray();
            Assert.Equal(32, bytes.Length);
            Assert.Equal(new byte[] { 0x1B, 0x2A, 0x12, 28, 0xFF, 0x40, 0x00, 0xFF }, bytes.Take(8));
            byte sum = 0;
            for (int i = 0; i < 31; i++)
                sum += bytes[i];
            // The last byte is the sum of the first 31 as a byte, so it wraps modulo 256; byte 7
            // holds the TOF sensor mode.
            Assert.Equal(sum, bytes[31]);
            Assert.Equal((byte)TOFSensorTypeSelect.ReflectiveMode, new LX500PrintHeader(TOFSensorTypeSelect.ReflectiveMode).ToArray()[7]);
        }

        [Fact]
        public void UnknownPrinterIsOffline()
        {
            Stub.Set("reset", "");
            var printer = new LX500Printer("NoSuchPrinter");
            // An unknown name fails the status read, marks the printer offline and makes NoPrinter
            // the shown error.
            Assert.False(printer.GetStatus(false));
            Assert.False(printer.LastStatusValid);
            Assert.True(printer.PrinterOffline);
            Assert.Equal(LX500Error.NoPrinter, printer.ShowErrorWithPriority());
            // An unreadable driver version reads as "Unknown", which Updates.IsNewer never
            // replaces.
            Assert.Equal("Unknown", WindowsPrinterBridge.GetPrinterDriverVersion("/no/such/driver.dll"));
        }
    }
}

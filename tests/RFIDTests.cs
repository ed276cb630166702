/*
 * Tests the RFID commands, the calibration routine and the pipe worker that programs tags for the
 * printer driver. The printer object, RFIDCmd and the LangMonComm singleton all go through the
 * winspool stub. Each test steers that stub with Stub.Set and reads it back with Stub.Get, using
 * "tag" for the tag's data and "tags" for how many tags answer. The "Printer" collection makes
 * xUnit run these tests one at a time, since they share the stub and the singleton. The
 * constructor resets the stub and lowers two settings, and Dispose restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElreVel.PrinterLibrary;
using LX500_StatusMon.Properties;
using Xunit;

namespace LX500_StatusMon.Tests
{
    /// <summary>
    /// The RFID jobs through LX500Printer on the printer stand-in, whose RFID module holds the
    /// tag of the label at the RFID position; the tests play the printer driver's side of the pipes.
    /// </summary>
    [Collection("Printer")]
    public class RFIDTests : IDisposable
    {
        readonly LX500Printer _printer;
        readonly RFIDCmd _cmd;
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values as they
        /// were before it sets both counts to 2; Dispose writes all three back.
        /// </summary>
        readonly int _numRetries = Settings.Default.RFIDNumRetries;
        readonly int _huntAttempts = Settings.Default.RFIDHuntAttempts;
        readonly bool _printReject = Settings.Default.PrintRejectOnRFIDFailure;

        public RFIDTests()
        {
            // Resetting first means each test sees the default stub, which has exactly one tag in
            // the field.
            Stub.Set("reset", "");
            // The library's string lookups, such as the calibration result text, then come from
            // this project's Resources.
            StringHandlerST.Instance.ResManager = Resources.ResourceManager;
            // Both counts are set before the printer and command objects are built, and they stay
            // lowered for every test in the class.
            Settings.Default.RFIDNumRetries = 2;
            Settings.Default.RFIDHuntAttempts = 2;
            _printer = new LX500Printer("LX500");
            _cmd = new RFIDCmd(_printer);
        }

        public void Dispose()
        {
            Settings.Default.RFIDNumRetries = _numRetries;
            Settings.Default.RFIDHuntAttempts = _huntAttempts;
            Settings.Default.PrintRejectOnRFIDFailure = _printReject;
        }

        [Fact]
        public void AntennaStrengthIsSetAndReadBack()
        {
            int strength = 0;
            Assert.True(_cmd.SetAntennaStrength(22));
            Assert.True(_cmd.GetAntennaStrength(ref strength));
            Assert.Equal(22, strength);
        }

        [Fact]
        public void ReadTagsGivesEveryTagInTheField()
        {
            // With the default single tag, ReadTags returns one entry, which is the stub's tag
            // data prefixed with "H".
            Assert.Equal(new ArrayList { "H" + Stub.Get("tag") }, _cmd.ReadTags());
            Stub.Set("tags", "2");
            // The "tags" value sets how many tags answer: 2 gives two entries, and 0 gives an
            // empty list that is not null, because Assert.Empty would throw on null.
            Assert.Equal(2, _cmd.ReadTags().Count);
            Stub.Set("tags", "0");
            Assert.Empty(_cmd.ReadTags());
        }

        [Fact]
        public void WriteTestTagWritesAndVerifiesTheTestData()
        {
            ArrayList tags = new ArrayList();
            Assert.True(_cmd.WriteTestTag(7, ref tags));
            // The test data gets the id appended as two digits, so an id of 7 adds "07".
            string written = Settings.Default.TestWriteData + "07";
            // The stub stores the encoded form, and the read-back in tags is decoded before
            // comparing; StartsWith lets the read-back run past the written data.
            Assert.Equal(RFIDCmd.StringToRFIDData(written), Stub.Get("tag"));
            Assert.StartsWith(written, RFIDCmd.RFIDDataToString((string)tags[0]));

            Stub.Set("tags", "0");
            // With no tag in the field, the write reports failure.
            Assert.False(_cmd.WriteTestTag(8, ref tags));
        }

        [Theory]
        [InlineData("0", false)]
        [InlineData("1", true)]
        [InlineData("2", false)]
        public void LookForOneTagMovesTheLabelAndWantsExactlyOneTag(string tags, bool found)
        {
            // The cases show that only exactly one tag counts as found; both 0 and 2 give false.
            Stub.Set("tags", tags);
            Assert.Equal(found, _cmd.LookForOneTag(false));
            // The status is refreshed after the call, so PaperIsAtRFID reflects it: the label is
            // at the RFID position whether the search succeeded or not.
            _printer.GetStatus(false, true);
            Assert.True(_printer.PaperIsAtRFID);
        }

        [Fact]
        public void HuntForTagWritesTheBankAskedFor()
        {
            // The last argument matches the data length in bytes: 12 hex digits give 6 here, and 8
            // give 4 below.
            Assert.True(_cmd.HuntForTag("E2001234ABCD", Segment.EPC, 0, 6));
            Assert.Equal("E2001234ABCD", Stub.Get("tag"));
            // For the User bank the stub's "tag" does not change, so the check reads that bank
            // back at offset 0 for 4 bytes.
            Assert.True(_cmd.HuntForTag("41424344", Segment.User, 0, 4));
            Assert.Equal(new ArrayList { "H41424344" }, _cmd.ReadTags(Segment.User, 0, 4));

            // With no tag, the hunt gives up after the two attempts set in the constructor and
            // returns false.
            Stub.Set("tags", "0");
            Assert.False(_cmd.HuntForTag("E2001234ABCD", Segment.EPC, 0, 6));
        }

        [Fact]
        public void CalibrateFindsTheLowestStrengthThatReadsOneTag()
        {
            // CalibrateStateChange receives each state as it is entered, so the list records the
            // path the routine took.
            var states = new List<RFIDCalibrate.CalibrateState>();
            var calibrate = new RFIDCalibrate(_printer) { CalibrateStateChange = states.Add };
            Assert.True(calibrate.Calibrate());
            Assert.Equal(Enumerable.Range(0, 6), states.Select(state => (int)state));  // every step, in order
            int strength = 0;
            Assert.True(_cmd.GetAntennaStrength(ref strength));
            // A successful run leaves the antenna at MinPowerDB, and the static result string
            // names that value followed by " dB".
            Assert.Equal(RFIDCmd.MinPowerDB, strength);
            Assert.Contains(RFIDCmd.MinPowerDB + " dB", RFIDCalibrate.GetCalResultString());

            states.Clear();
            Stub.Set("tags", "0");
            // Without a tag, the run stops after Initial and Position and reports Complete
            // straight away. The result string is then the RFIDCalibrateFailed resource.
            Assert.False(calibrate.Calibrate());
            Assert.Equal(new[] { (int)RFIDCalibrate.CalibrateState.CalibrateInitial, (int)RFIDCalibrate.CalibrateState.CalibratePosition,
                (int)RFIDCalibrate.CalibrateState.CalibrateComplete }, states.Select(state => (int)state));
            Assert.Equal(Resources.ResourceManager.GetString("RFIDCalibrateFailed"), RFIDCalibrate.GetCalResultString());
        }

        /// <summary>
        /// The printer driver's ends of the two pipes.
        /// </summary>
        sealed class Driver : IDisposable
        {
            /// <summary>
            /// These are one-way client ends on the local machine ("."). Their names must match the
            /// pipes the worker serves, and the names are seen from the server's side.
            /// </summary>
            readonly NamedPipeClientStream _toServer = new NamedPipeClientStream(".", "LX500_ToServer", PipeDirection.Out);
            readonly NamedPipeClientStream _fromServer = new NamedPipeClientStream(".", "LX500_FromServer", PipeDirection.In);

            public Driver()
            {
                // Each Connect waits up to 10 seconds and throws TimeoutException if the worker is
                // not listening.
                _toServer.Connect(10000);
                _fromServer.Connect(10000);
            }

            public void Send(string commands)
            {
                // ASCII keeps every "\0" separator as a single byte. Flush pushes the bytes out
                // before the caller waits for an answer.
                byte[] bytes = Encoding.ASCII.GetBytes(commands);
                _toServer.Write(bytes, 0, bytes.Length);
                _toServer.Flush();
            }

            public string Answer()
            {
                // The reply is expected to arrive in a single read of at most 100 bytes.
                byte[] buffer = new byte[100];
                // The read is asynchronous, so Wait can bound it; a blocking Read on the pipe has
                // no timeout.
                Task<int> read = _fromServer.ReadAsync(buffer, 0, buffer.Length);
                Assert.True(read.Wait(60000), "no answer from LangMonComm");
                // Only the bytes actually read are decoded, so a closed pipe (0 bytes) yields an
                // empty string.
                return Encoding.ASCII.GetString(buffer, 0, read.Result);
            }

            public void Dispose()
            {
                _toServer.Dispose();
                _fromServer.Dispose();
            }
        }

        static string RFIDCommand(string hexData)
        {
            // For example, "E20011112222" gives "<RFID>,0,6,0,0,0,<EPC bank
            // number>,E20011112222\0". The byte count is half the hex length, and the NUL ends the
            // command like the other messages.
            return "<RFID>,0," + hexData.Length / 2 + ",0,0,0," + (int)Segment.EPC + "," + hexData + "\0";
        }

        /// <summary>
        /// Waits until the worker waits on the user for a missing tag; the printer the tabs share
        /// then shows it on the error page with Retry and Continue, and the user answers.
        /// </summary>
        void AnswerError(Action handler)
        {
            // The worker sets AlignmentNeeded on the singleton while it waits for the user; the
            // spin fails the test if that has not happened within 60 seconds.
            Assert.True(SpinWait.SpinUntil(() => LangMonComm.Instance().RFIDSubsystemError == LX500Error.AlignmentNeeded, 60000));
            Assert.True(_printer.GetStatus(false));
            // The test's own printer object does not see the worker's error by itself, so it is
            // copied over before the error page is checked.
            _printer.RFIDSubsystemError = LangMonComm.Instance().RFIDSubsystemError;
            ILX500Printer shown = _printer;
            // The printer must report errors, and the error it shows first must be an RFID one.
            Assert.True(shown.HasErrors && LX500Printer.IsRFIDError(shown.ShowErrorWithPriority()));
            Thread.Sleep(100);
            handler();
        }

        [Fact]
        public void LangMonCommProgramsTagsForTheDriver()
        {
            LangMonComm comm = LangMonComm.Instance();
            // The worker is started before the Driver connects, because Connect waits for its
            // pipes.
            comm.Start("LX500");
            try
            {
                using (Driver driver = new Driver())
                {
                    // The first write carries "StartMsg" and a command together. The worker
                    // separates them at the NULs, answers "success" and leaves the data on the
                    // tag.
                    driver.Send("StartMsg\0" + RFIDCommand("E20011112222"));
                    Assert.Equal("success", driver.Answer());
                    Assert.Equal("E20011112222", Stub.Get("tag"));

                    // No tag: the worker waits for the user; a retry tries again.
                    Stub.Set("tags", "0");
                    driver.Send(RFIDCommand("E20033334444"));
                    // The handler puts a tag back before calling Retry, so the retried write
                    // succeeds and answers "success".
                    AnswerError(() => { Stub.Set("tags", "1"); comm.RetryHandler(); });
                    Assert.Equal("success", driver.Answer());
                    Assert.Equal("E20033334444", Stub.Get("tag"));

                    Stub.Set("tags", "0");
                    Settings.Default.PrintRejectOnRFIDFailure = true;
                    // The status is refreshed first so TotalPageCount is current before it is
                    // saved as the baseline.
                    _printer.GetStatus(false, true);
                    uint prints = _printer.TotalPageCount;
                    driver.Send(RFIDCommand("E20055556666"));
                    // With PrintRejectOnRFIDFailure on, Continue answers "continue" and prints one
                    // page, raising the count by one.
                    AnswerError(comm.ContinueHandler);
                    Assert.Equal("continue", driver.Answer());
                    _printer.GetStatus(false, true);
                    Assert.Equal(prints + 1, _printer.TotalPageCount);
                    // With the setting off, Continue answers the same but prints nothing, so the
                    // count stays at prints + 1.
                    Settings.Default.PrintRejectOnRFIDFailure = false;
                    driver.Send(RFIDCommand("E20055556666"));
                    AnswerError(comm.ContinueHandler);
                    Assert.Equal("continue", driver.Answer());
                    _printer.GetStatus(false, true);
                    Assert.Equal(prints + 1, _printer.TotalPageCount);

                    driver.Send(RFIDCommand("E20055556666"));
                    AnswerError(comm.CancelHandler);
                    Assert.Equal("cancel", driver.Answer());

                    // feedpage feeds the label at the RFID position (a new label has another
                    // TID), and not one elsewhere; the <RFID> behind it tells it was handled.
                    Stub.Set("tags", "1");
                    _printer.GetStatus(false, true);
                    Assert.True(_printer.PaperIsAtRFID);
                    // The TID bank (8 bytes) tells labels apart. Reading it before and after
                    // feedpage shows whether a new label reached the RFID position.
                    string tid = (string)_cmd.ReadTags(Segment.TID, 0, 8)[0];
                    driver.Send("feedpage\0" + RFIDCommand("E20099990000"));
                    Assert.Equal("success", driver.Answer());
                    Assert.NotEqual(tid, _cmd.ReadTags(Segment.TID, 0, 8)[0]);
                    // FeedPaper moves the paper away from the RFID position, so the next feedpage
                    // is expected to leave the same label and TID in place.
                    _printer.FeedPaper();
                    tid = (string)_cmd.ReadTags(Segment.TID, 0, 8)[0];
                    driver.Send("feedpage\0" + RFIDCommand("E20099991111"));
                    Assert.Equal("success", driver.Answer());
                    Assert.Equal(tid, _cmd.ReadTags(Segment.TID, 0, 8)[0]);

                    // "close" ends this session. The next block then connects again on fresh
                    // pipes.
                    driver.Send("close\0");
                }

                // The worker waits for the driver again.
                using (Driver driver = new Driver())
                {
                    driver.Send(RFIDCommand("E20077778888"));
                    Assert.Equal("success", driver.Answer());
                    Assert.Equal("E20077778888", Stub.Get("tag"));
                }
            }
            finally
            {
                // Shutdown runs in finally so the singleton worker stops even when an assert
                // fails, before other tests use it.
                comm.Shutdown();
            }
        }
    }
}

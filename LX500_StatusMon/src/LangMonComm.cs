/*
 * Runs the monitor's end of a named-pipe link with the printer driver through a lazily created
 * singleton. Start blocks until both pipes named after the printer are set up, retrying every
 * three seconds, then hands reading to a background task that reconnects whenever the driver
 * connection fails or sends close. Commands arrive separated by NUL characters. An RFID command
 * programs a tag; when that fails, the worker blocks in SetErrorAndWait until the UI calls
 * CancelHandler, RetryHandler or ContinueHandler, and the outcome is written back to the driver as
 * a short word. Shutdown sets a flag that the worker checks between reads.
 */
using System;
using System.Threading;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using System.Threading.Tasks;

namespace LX500_StatusMon
{
    class LangMonComm
    {
        /// <summary>
        /// Created by Start; Shutdown and SendResponse use it, so they expect Start to have run.
        /// </summary>
        private NamedPipes _pipes;
        private IRX500Printer _lx500;

        /// <summary>
        /// Positions of the comma-separated fields in an RFID command, which must split into
        /// exactly eight fields. Only the byte count, segment offset, segment and data fields are
        /// read.
        /// </summary>
        enum RFIDParamOffsets
        {
            RFIDIdentifier = 0,
            RFIDDataOffset = 1,
            RFIDNumBytes = 2,
            RFIDTagType = 3,
            Flags = 4,
            SegmentOffset = 5,
            Segment = 6,
            RFIDData = 7,
        }

        /// <summary>
        /// Answers passed between user, worker and driver; ResponseToCmd turns each one into the
        /// word written to the pipe, and None gives an empty string.
        /// </summary>
        public enum Response
        {
            None      = 0,
            Pause     = 1,
            Continue  = 2,
            Cancel    = 3,
            Retry     = 4,
            Success   = 5
        }

        private readonly TracerST _trace;

        /// <summary>
        /// StateWaitingForErrorResponse is the only state in which the three response handlers act.
        /// </summary>
        enum State
        {
            StateNotRunning,
            StateConnecting,
            StateConnected,
            StateDisconnected,
            StateWaitingForErrorResponse,
            StateTerminated,
        };

        /// <summary>
        /// Singleton instance.
        /// </summary>
        static LangMonComm _instance;

        /// <summary>
        /// Returns a reference to the singleton 'LangMonComm' class.
        /// </summary>
        public static LangMonComm Instance()
        {
            if (_instance == null)
            {
                _instance = new LangMonComm();
            }
            return _instance;
        }

        /// <summary>
        /// True from Start until Shutdown, including while the worker waits for an error answer.
        /// </summary>
        public bool IsRunning()
        {
            return _state != State.StateNotRunning && _state != State.StateTerminated;
        }

        private State _state;
        private bool _fTerminateRequested;
        /// <summary>
        /// The error the worker is waiting on, or None when no answer is pending; exposed through
        /// RFIDSubsystemError.
        /// </summary>
        private LX500Error _activeError;
        /// <summary>
        /// The worker blocks on this manual-reset event; a handler sets it and SetErrorAndWait
        /// resets it after waking.
        /// </summary>
        private ManualResetEvent _errorResponseEvent;
        /// <summary>
        /// Written by a handler before it sets the event, and read and cleared by the worker after
        /// waking.
        /// </summary>
        private Response _lastResponse;

        public LX500Error RFIDSubsystemError => _activeError;

        private LangMonComm()
        {
            _trace = TracerST.Instance;
            _fTerminateRequested = false;
            _state = State.StateNotRunning;
            _activeError = LX500Error.None;
            _errorResponseEvent = new ManualResetEvent(false);
            _lastResponse = Response.None;
        }

        // Response handlers.
        //

        public void CancelHandler()
        {
            // Ignored unless the worker is waiting. The answer is stored before the event is set,
            // so the worker sees it when it wakes. RetryHandler and ContinueHandler follow the
            // same pattern.
            if (_state == State.StateWaitingForErrorResponse)
            {
                _trace.LogMsg("LangMonComm: User chose cancel.");
                _lastResponse = Response.Cancel;
                _errorResponseEvent.Set();
            }
        }

        private delegate void Retry();
        public void RetryHandler()
        {
            if (_state == State.StateWaitingForErrorResponse)
            {
                _trace.LogMsg("LangMonComm: User chose retry.");
                _lastResponse = Response.Retry;
                _errorResponseEvent.Set();
            }
        }

        private delegate void Continue();
        public void ContinueHandler()
        {
            if (_state == State.StateWaitingForErrorResponse)
            {
                _trace.LogMsg("LangMonComm: User chose continue.");
                _lastResponse = Response.Continue;
                _errorResponseEvent.Set();
            }
        }

        /// <summary>
        /// Blocks the worker thread, with no timeout, until a handler answers. While it blocks, the
        /// state reads as waiting and RFIDSubsystemError reports the error, so the UI can offer its
        /// buttons. Afterwards the previous state is restored, the stored answer and the error go
        /// back to None, and the answer is returned.
        /// </summary>
        private Response SetErrorAndWait(LX500Error error)
        {
            _trace.LogMsg($"SetErrorAndWait: {error.ToString()}");
            _activeError = error;
            State savedState = _state;
            _state = State.StateWaitingForErrorResponse;
            _errorResponseEvent.WaitOne();
            // Resetting right after waking makes the next wait block again instead of returning at
            // once.
            _errorResponseEvent.Reset();
            _state = savedState;
            Response resp = _lastResponse;
            _lastResponse = Response.None;
            _activeError = LX500Error.None;
            _trace.LogMsg($"SetErrorAndWait returning: {resp.ToString()}");
            return resp;
        }

        // Start named pipe exchange with the Windows printer driver.
        public void Start(string printerName)
        {
            // Clears any earlier terminate request so that a new Start can run the worker again.
            _fTerminateRequested = false;
            _state = State.StateConnecting;
            _pipes = new NamedPipes();
            _lx500 = new LX500Printer(printerName);
            _trace.LogMsg("RFID Enabled printer - starting comms");
            while (true)
            {
                _trace.LogMsg("LangMonComm: Setting up pipe.");
                // Runs on the caller's thread and repeats every three seconds until both pipes
                // exist; their names are the printer name under the local pipe namespace with
                // _ToServer and _FromServer appended.
                if (_pipes.SetupPipe("\\\\.\\Pipe\\" + printerName + "_ToServer", "\\\\.\\Pipe\\" + printerName + "_FromServer"))
                {
                    _trace.LogMsg("LangMonComm: Setup pipe.");
                    break;
                }
                else
                {
                    Thread.Sleep(3000);
                }
            }

            // Reading moves to a thread-pool task, so Start returns without waiting for the driver
            // to connect.
            Task.Run(() => { this.CommWorker(); });
        }

        public void Shutdown()
        {
            try {
                _fTerminateRequested = true;
                // The pipes are closed once setup has started, also while the worker waits for the
                // driver to connect again; in any other state only the flag is set.
                if (_state == State.StateConnecting ||
                    _state == State.StateConnected ||
                    _state == State.StateDisconnected)
                {
                    _pipes.Close();
                }
                // Marked terminated even when the pipes were left open, so IsRunning becomes
                // false. The worker notices the flag only after a failed connect or between reads.
                _state = State.StateTerminated;
            }
            catch (Exception)
            {
                // Ignore any errors on shutdown.
            }
        }

        /// <summary>
        /// Writes the response word to the pipe and always returns true.
        /// </summary>
        public bool SendResponse(Response response)
        {
            _trace.LogMsg(response.ToString());
            _pipes.Write(ResponseToCmd(response));

            return true;
        }

        /// <summary>
        /// Outer loop: wait for the driver to connect, retrying every three seconds and leaving
        /// only if a shutdown was requested. Inner loop: poll the pipe every 100 ms, split what was
        /// read on NUL characters and handle each non-empty command in order.
        /// </summary>
        private void CommWorker()
        {
            while (true)
            {
                _trace.LogMsg("LangMonComm: Waiting for Driver to connect");
                if (_pipes.Connect())
                {
                    _state = State.StateConnected;
                    _trace.LogMsg("LangMonComm: Driver Connected");
                }
                else
                {
                    _trace.LogMsg("LangMonComm: Driver Connection FAILED");
                    if (_fTerminateRequested)
                    {
                        _trace.LogMsg("LangMonComm: backgroundWorkerWatchPipe Cancelled");
                        break;
                    }
                    Thread.Sleep(3000);
                    continue;
                }
                _trace.LogMsg("LangMonComm: Start reading messages from driver");

                // read incoming commands from the driver
                while (true)
                {
                    // Check for shutdown.
                    if (_fTerminateRequested)
                    {
                        _trace.LogMsg("LangMonComm: backgroundWorkerWatchPipe Cancelled");
                        return;
                    }

                    string cmds = _pipes.Read();
                    if (!string.IsNullOrEmpty(cmds))
                    {
                        //parse each command in the queue
                        string[] individualCommands = cmds.Split('\0');
                        // A command containing close disconnects the pipe and skips the rest of
                        // this batch; the state check below then leaves the inner loop, so the
                        // outer loop waits for a new connection.
                        foreach (string cmd in individualCommands)
                        {
                            //skip empty string
                            if (!string.IsNullOrEmpty(cmd))
                            {
                                //  Log messages are consumed in Driverwin.dll
                                _trace.LogMsg(">>>CMD>>> " + cmd);

                                //check for close
                                if (cmd.Contains("close"))
                                {
                                    //pipe connection lost
                                    _pipes.Disconnect();
                                    _state = State.StateDisconnected;
                                    _trace.LogMsg("LangMonComm: Received Close Cmd breaking loop");
                                    break;
                                }

                                // Handled synchronously, so an RFID command that waits for a user
                                // answer stops all reading until it returns.
                                ProcessLangMonCommand(cmd, _lx500);
                            }
                        }
                    }
                    if (_state == State.StateDisconnected)
                    {
                        break;
                    }

                    //Sleep a while before polling
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Dispatches on how the command starts: RFID programming, page feed or the start message.
        /// Anything else is ignored, and true is always returned.
        /// </summary>
        private bool ProcessLangMonCommand(string cmd, IRX500Printer lx500)
        {
            if (cmd.StartsWith("<RFID>")) // Program some RFID info 
            {
                _trace.LogMsg($"ProcessLangMonCommand: {cmd}");

                // An RFID command that does not split into exactly eight comma fields is dropped
                // without any answer to the driver.
                RFIDCmd rfidCmd = new RFIDCmd(lx500);

                //parse parameters by splitting the long string by comma
                string[] parameters = cmd.Split(',');

                // reality checking
                if (parameters.Length == 8)
                {

                    // Parse our paramaters out of the command.
                    Segment segment  = (Segment) Int32.Parse(parameters[(int)RFIDParamOffsets.Segment]);
                    // A non-numeric segment, segment offset or byte count makes Int32.Parse throw.
                    string  rfidData = parameters[(int)RFIDParamOffsets.RFIDData];
                    int     segment_offset = Int32.Parse(parameters[(int)RFIDParamOffsets.SegmentOffset]);

                    // Data to program.
                    int byteCount = Int32.Parse(parameters[(int)RFIDParamOffsets.RFIDNumBytes]);
                    // An odd count is raised by one and one more byte is appended to the data, so
                    // 5 becomes 6.
                    if ((byteCount % 2) > 0)
                    {
                        // always send an even number of bytes to the RFID reader
                        _trace.LogError(String.Format("Odd number of bytes ({0}). Add SPACE to make it even.", byteCount));
                        byteCount = byteCount + 1;
                        rfidData = rfidData + "20";
                    }
                    // Waits for the printer to go idle and refreshes its status, so that
                    // PaperIsAtRFID reflects the current label before tag hunting starts.
                    lx500.WaitForPrinterIdle(20);
                    lx500.GetStatus(false, true);

                    _trace.LogMsg("--->Enter loop to program RFID");
                    // keep programming until it is cancelled
                    while (true)
                    {
                        // Each pass either succeeds or records why it failed and waits for the
                        // user. Retry repeats the pass; Continue and Cancel end the loop after
                        // telling the driver.
                        LX500Error retry_reason = LX500Error.None;

                        // Use our good tag hunting algorithm.
                        if (rfidCmd.LookForOneTag(lx500.PaperIsAtRFID))
                        {
                            // Write the tag and verify it (in another way).
                            //
                            if (rfidCmd.WriteTagAndVerify(rfidData, segment, segment_offset, byteCount))
                            {
                                // Success is reported after either the direct write-and-verify or
                                // the fallback hunt succeeds.
                                SendResponse(Response.Success);
                                break;
                            }

                            // Since we had problems writing, go hunting for a tag.
                            //
                            if (rfidCmd.HuntForTag(rfidData, segment, segment_offset, byteCount))
                            {
                                _trace.LogMsg("Hunt successful - continue");
                                SendResponse(Response.Success);
                                break;
                            }
 
                            // Writing the tag failed.
                            //
                            retry_reason = LX500Error.ProgrammingFailed;
                        }
                        else
                        {
                            // No label ready.
                            //
                            retry_reason = LX500Error.AlignmentNeeded;
                        }

                        // The reason is shown through RFIDSubsystemError while this worker blocks
                        // for the user's answer.
                        Response resp = SetErrorAndWait(retry_reason);
                        if (resp == Response.Continue)
                        {
                            // When this setting is on, a reject print is sent before the driver is
                            // told to continue past the failed tag.
                            if (Properties.Settings.Default.PrintRejectOnRFIDFailure)
                            {
                                _trace.LogMsg("Send RFID reject print");
                                lx500.SendRejectPrint();
                            }

                            SendResponse(Response.Continue);
                            break;
                        }
                        else if (resp == Response.Retry)
                        {
                            // No need to change state.
                            //
                            _trace.LogMsg("response = Retry");
                        }
                        else if (resp == Response.Cancel)
                        {
                            SendResponse(Response.Cancel);
                            break;
                        }
                    }
                    _trace.LogMsg("---< Leaving loop to program RFID");
                }
            }
            else if (cmd.StartsWith("feedpage")) // Other commands not related to RFID Programming 
            {
                // Status is refreshed first, so the page is fed only when a label sits at the RFID
                // position.
                lx500.GetStatus(false, true);
                if (lx500.PaperIsAtRFID)
                {
                    _trace.LogMsg("Feedpage command and Label at RFID - FEED now");
                    lx500.FeedPaper();
                }
                else
                {
                    _trace.LogMsg("Feedpage command but Label not at RFID position - SKIP feed");
                }
            }
            else if (cmd.StartsWith("StartMsg"))  // Communications start message from named pipe
            {
                // note: This mesage prevents pop message "RFID Programming subsystem has reported an error" 
                _trace.LogMsg("LangMonComm: Received StartMsg");
            }
            return true;
        }

        /// <summary>
        /// Maps each answer to the word the driver reads; None and any unlisted value give an empty
        /// string.
        /// </summary>
        private string ResponseToCmd(Response response)
        {
            switch (response)
            {
                case Response.Pause:
                    return "pause";

                case Response.Continue:
                    return "continue";

                case Response.Cancel:
                    return "cancel";

                case Response.Retry:
                    return "retry";

                case Response.Success:
                    return "success";

                default:
                    return "";
            }
        }
    }
}

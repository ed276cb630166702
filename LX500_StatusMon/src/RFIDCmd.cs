/*
 * Wraps an IRX500Printer so that RFID text commands can be sent, their replies parsed, and the
 * paper positioned over the RFID antenna. Tag data travels as hex text with a leading "H": the
 * static helpers convert it to and from readable text, and ReadTags pulls those lines out of the
 * module's reply. The write methods send a WRITE command, require "WROK" in the reply and then
 * read the tag back to compare. LookForOneTag and HuntForTag repeat reads or writes while nudging
 * the tag position with MoveTag, and MoveToRFID first brings the paper to a stop position. Every
 * printer call shares the one _lx500 instance and the one tracer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using LX500_StatusMon.Properties;

namespace LX500_StatusMon
{
    /// <summary>
    /// Holds no tag state of its own; every call goes straight to the printer. The methods block
    /// with Thread.Sleep and with polling loops, so they should not run on a thread that must stay
    /// responsive.
    /// </summary>
    class RFIDCmd
    {
        /// <summary>
        /// Field strength limits in dB. SetAntennaStrength does not check them, so callers must
        /// keep values in this range.
        /// </summary>
        public const int MinPowerDB = 15;
        public const int MaxPowerDB = 30;

        #region Constructors

        /// <summary>
        /// The tracer comes from the shared TracerST.Instance rather than from a parameter. The
        /// printer object is stored as given and used by every instance method.
        /// </summary>
        public RFIDCmd(IRX500Printer lx500)
        {
            _trace = TracerST.Instance;
            _lx500 = lx500;
        }

        #endregion

        #region Public Routines

        /// <summary>
        /// Decodes hex tag text into printable characters. For example, "H4142" becomes "4142" and
        /// then "AB". Bytes outside 32..127 become a space, and a pair that fails to parse is
        /// dropped silently. Input of odd length, after the "H" is removed, returns an empty
        /// string.
        /// </summary>
        public static string RFIDDataToString(string rfidData)
        {
            String normalized = NormalizeString(rfidData);
            string output = "";
            if (normalized.Length % 2 == 0)
            {
                for (int i = 0; i < normalized.Length; i += 2)
                {
                    string hexPair = normalized.Substring(i, 2);

                    try
                    {
                        UInt32 c = System.Convert.ToUInt32(hexPair, 16);
                        if ((c < 32) || (c > 127))
                        {
                            output += " ";
                        }
                        else
                        {
                            output += ((char)c).ToString();
                        }
                    }
                    catch
                    {
                    }  
                }
            }
            return output;
        }

        /// <summary>
        /// Encodes each character as the hex of its low byte using "X", which adds no zero padding.
        /// "AB" gives "4142", but a character below 0x10 gives only one digit, so the result can
        /// have an odd length.
        /// </summary>
        public static string StringToRFIDData(string value)
        {
            string output = "";
            foreach (var c in value.ToCharArray())
                output += ((byte)c).ToString("X");
            return output;
        }
        /// <summary>
        /// Removes a single leading "H" if there is one and otherwise returns the input unchanged.
        /// Tag lines from ReadTags keep the "H", so callers run them through this before comparing
        /// hex.
        /// </summary>
        public static string NormalizeString(String tag)
        {
            String normalized = tag;

            if (normalized.StartsWith("H"))
            {
                normalized = normalized.Remove(0, 1);

            }

            return normalized;

        }

        /// <summary>
        /// Returns true only when a read-back matches nValue exactly, not merely when the module
        /// accepts the set command. The value is written to both parts of the attribute. A full
        /// success costs about 1.5 s of sleeps.
        /// </summary>
        public  bool SetAntennaStrength(int nValue)
        {
            bool fSuccess = false;

            //LX600 SDK: FW versions lower than 1.8.0.3, you must wait 300ms after sending the ATTRIBUTE command before doing anything with the RFID module.
            System.Threading.Thread.Sleep(500);

            // For example, nValue 25 gives "ATTRIBUTE FIELDSTRENGTH=25DB,25DB".
            string cmd = string.Format("ATTRIBUTE FIELDSTRENGTH={0}DB,{1}DB", nValue, nValue);
            _trace.LogMsg("RFID: SetAntennaStrength--> " + cmd);
            string response = "";
            if (_lx500.RFIDCmd(cmd, _responseOK, ref response, 3, 10))
            {
                _trace.LogMsg("Response = " + response);
                // Read the antenna strength back
                for (int i = 0; i < 2; i++)  // Two tries.  First one may fail
                {
                    int readStrength = 0;
                    //LX600 SDK: FW versions lower than 1.8.0.3, you must wait 300ms after sending the ATTRIBUTE command before doing anything with the RFID module.
                    System.Threading.Thread.Sleep(500);
                    if ((GetAntennaStrength(ref readStrength)) && (readStrength == nValue))
                    {
                        fSuccess = true;
                        _trace.LogMsg("RFID: SetAntennaStrength Passed");

                        // LX600 SDK: FW versions lower than 1.8.0.3, you have to wait 300ms after sending the ATTRIBUTE command before doing anything with the RFID module.
                        System.Threading.Thread.Sleep(500);
                        break;
                    }
                }
                if (fSuccess == false)
                {
                    _trace.LogMsg("RFID: SetAntennaStrength Failed 10 retries");
                }
            }
            else
            {
                _trace.LogMsg("RFID: SetAntennaStrength Failed");
            }
            return fSuccess;
        }

        /// <summary>
        /// Sends the query up to three times. It stops at the first reply it can parse. strength is
        /// left unchanged when every try fails.
        /// </summary>
        public  bool GetAntennaStrength(ref int strength)
        {
            bool fSuccess = false;
            _trace.LogMsg("RFID: GetAntennaStrength called");
            for (int i = 0; i <= 2; i++)
            {
                string cmd = "ATTRIBUTE FIELDSTRENGTH";
                string response = "";
                // Send ATTRIBUTE FIELDSTRENGTH ..  OK returned
                //  "OK>\r\nATTRIBUTE\r\nFIELDSTRENGTH=29DB,29DB\r\n\r\nOK>"
                if (!_lx500.RFIDCmd(cmd, _responseOK, ref response, 3, 10))
                {
                    _trace.LogMsg("RFID: GetAntennaStrength Failed");
                    continue;
                }
                if ((!string.IsNullOrEmpty(response)) && (response.Contains("FIELDSTRENGTH")))
                {
                    _trace.LogMsg("RFID: GetAntennaStrength received: " + response);
                    int index = response.IndexOf("FIELDSTRENGTH");
                    // Takes exactly 16 characters from the keyword. "FIELDSTRENGTH=29" is 13 + 1 +
                    // 2 characters, so the split gives "29" as parts[1]. A one-digit value would
                    // leave a trailing "D" in that part, the conversion would throw, and the loop
                    // would try again.
                    string[] parts = response.Substring(index, 16).Split(System.Convert.ToChar("="));
                    try
                    {
                        strength = System.Convert.ToUInt16(parts[1]);
                        fSuccess = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        _trace.LogMsg("RFID: Exception GetAntennaStrength received: " + response + "  " + ex.Message);
                    }
                }
            }
            _trace.LogMsg("RFID: GetAntennaStrength returning");
            return fSuccess;
        }


        /// <summary>
        /// Returns one entry per reply line that starts with "H", with the prefix kept. On a failed
        /// command, or when no tag answers, the list is empty. Callers treat the count as the
        /// number of tags the antenna sees.
        /// </summary>
        public ArrayList ReadTags(Segment segment = Segment.EPC, int startByte = 0, int numRFIDBytes = 0)
        {
            ArrayList tags = new ArrayList();
            string response = "";
            // Read the tag before change
            string cmd = "READ";
            if (segment != Segment.EPC)
            {
                // Only a non-EPC segment gets an explicit address: segment number, start byte and
                // byte count. Plain "READ" uses the module's default EPC read.
                cmd = string.Format("READ HEX({0}:{1},{2})\r\n", (int)segment, startByte, numRFIDBytes);
            }
            // Good response is: OK>\r\nREAD\r\nH8280010067E1B88C81BF1C2A\r\n\r\nOK>
            if (_lx500.RFIDCmd(cmd, _responseOK, ref response, 3, 100))
            {
                string[] lines = response.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (line.StartsWith("H"))
                        {

                            char[] stringSeparators = new char[] {'\r'};
                            // Cuts off any '\r' left on the line, since the split above works only
                            // on complete CRLF pairs.
                            string[] parts = line.Split(stringSeparators);
                            string tag = parts[0];
                            tags.Add(tag);
                        }
                    }
                }
            }
            else
            {
                _trace.LogMsg("RFID: ReadTags SendRFIDData failed");
            }
            return tags;
        }

        /// <summary>
        /// Writes the configured test text plus a two-digit counter to the EPC, then reads it back
        /// as text. tags is replaced with the read result, so the caller sees what the antenna
        /// returned.
        /// </summary>
        public  bool WriteTestTag(int nVal, ref ArrayList tags)
        {
            string testData = Properties.Settings.Default.TestWriteData;
            _trace.LogMsg("RFID: WriteTestTag");

            // First write
            string toWrite = testData + nVal.ToString("D2");
            string hexData = StringToRFIDData(toWrite);
            if (hexData.Length % 2 > 0)
            {
                _trace.LogError(string.Format("Odd number of bytes ({0}). Add SPACE to make it even.", hexData.Length));
                // Adds one hex space byte so that the WRITE data has whole bytes. The verify below
                // still compares against toWrite without that space, which works because it uses a
                // prefix match.
                hexData = hexData + "20";
            }

            // Good response: OK>\r\nWRITE EPCID= H3000480805C7F101B1EB7C9C1\r\nWROK\r\n\r\nOK>
            string cmd = "WRITE EPCID= H" + hexData;
            string response = "";
            if (_lx500.RFIDCmd(cmd, _responseOK, ref response, 3, 100))
            {
                if (!response.Contains("WROK"))
                {
                    _trace.LogMsg("RFID: Write Failed " + response);
                    return false;
                }
                else
                {
                    _trace.LogMsg("RFID: Write Successful");

                    // Good response for read: OK>\r\nREAD\r\nH3000480805C7F101B1EB7C9C1\r\n\r\nOK>
                    tags = ReadTags(Segment.EPC, 0, 0);
                    string readBackText = "";
                    // All tags read are decoded and joined. If a second tag answers, its text
                    // follows the first, and only the start of the joined text is checked.
                    foreach (string s in tags)
                    {
                        readBackText += RFIDCmd.RFIDDataToString(s);
                    }
                    if (readBackText.StartsWith(toWrite))
                    {
                        _trace.LogMsg("RFID: Verify Successful " + toWrite);
                        return true;
                    }
                    else
                    {
                        _trace.LogMsg("RFID: Verify Fails " + toWrite);
                        return false;
                    }
                }
            }
            _trace.LogMsg("RFID: WriteTestTag returning false");
            return false;
        }

        /// <summary>
        /// hexDataToWrite is expected without the "H", which this method adds. The check compares
        /// it, ignoring case, against the start of the first tag read back from the same segment
        /// and range. A write that gets "WROK" but reads back no tags falls through to the failure
        /// log at the end.
        /// </summary>
        public  bool WriteTagAndVerify(string hexDataToWrite, Segment segment, int startByte = 0, int numRFIDBytes = 0)
        {
            _trace.LogMsg("WriteTagAndVerify");
            string cmd = "WRITE EPCID= H";
            if (segment != Segment.EPC)
            {
                cmd = string.Format("WRITE HEX({0}:{1},{2}) = H", (int)segment, startByte, numRFIDBytes);
            }
            cmd = cmd + hexDataToWrite;
            string response = "";
            if (_lx500.RFIDCmd(cmd, _responseOK, ref response, 3, 100))
            {
                if (!response.Contains("WROK"))
                {
                    _trace.LogMsg("RFID: Write Failed " + response);
                    return false;
                }
                else
                {
                    _trace.LogMsg("RFID: Write Successful. Now verify");
                    ArrayList tags = ReadTags(segment, startByte, numRFIDBytes);
                    if (tags.Count > 0)
                    {
                        String rfidResponse = NormalizeString((string)tags[0]);

                        if (rfidResponse.ToLower().StartsWith(hexDataToWrite.ToLower()))
                        {
                            _trace.LogMsg("RFID: Verify Successful " + hexDataToWrite);
                            return true;

                        }
                        else
                        {
                            _trace.LogMsg(string.Format("RFID: Verify Fail {0} (Correct={1})", rfidResponse, hexDataToWrite));
                            return false;
                        }
                    }
                }

            }

            _trace.LogError("WriteTagAndVerify failed");
            return false;
        }

        /// <summary>
        /// Succeeds only when exactly one tag answers; zero or several both count as a miss.
        /// fCancel is a local that stays false, so MoveToRFID cannot be cancelled from here.
        /// </summary>
        public  bool LookForOneTag(bool fPaperAtRFID)
        {
            bool fResult = false;
            short nModifyHalt = 0;
            bool fCancel = false;

            _trace.LogMsg("Look for One Tag");

            if (!fPaperAtRFID)
            {
                _trace.LogMsg("Paper not at RFID - move to RFID");
                // No tag is looked for when the paper did not reach the RFID position.
                if (!MoveToRFID(ref fCancel, false))
                    return false;
            }

            // Shift pattern with step size s: i = 0 reads in place, odd i passes +s*(i+1), and
            // even i passes -s*(i+1). With s = 10 this gives +20, -30, +40 and so on. The move at
            // the end of the last try is not followed by another read.
            for (int i = 0; i < Settings.Default.RFIDNumRetries; i++)
            {
                if (ReadTags().Count == 1)
                {
                    fResult = true;
                    break;
                }
                if (i < Settings.Default.RFIDNumRetries-1)
                {
                    _trace.LogMsg(String.Format("LookForOneTag RETRY {0}", i+1));
                }
                if (i == 0)
                {
                    _trace.LogMsg("LookForOneTag:  Failed First Time Don't Move Yet");
                }
                else if (i % 2 > 0)
                {
                    // Limited to the largest short so that the cast below cannot wrap to a
                    // negative value.
                    int nStepVal = Settings.Default.RFIDHuntStepSize * (i + 1);
                    if (nStepVal > 32767)
                    {
                        nStepVal = 32767;
                    }
                    nModifyHalt = (short)nStepVal;
                    _trace.LogMsg(String.Format("LookForOneTag:  MoveTag for retry to ({0})\n", nModifyHalt));
                    _lx500.MoveTag(nModifyHalt);
                }
                else
                {
                    int nStepVal = -(short)(Settings.Default.RFIDHuntStepSize * (i + 1));
                    if (nStepVal < -32768)
                    {
                        nStepVal = -32768;
                    }
                    nModifyHalt = (short)nStepVal;
                    _trace.LogMsg(String.Format("LookForOneTag:  MoveTag for retry to ({0})\n", nModifyHalt));
                    _lx500.MoveTag(nModifyHalt);
                }
            }

            _trace.LogMsg(String.Format("Look for One Tag ({0})", fResult));
            return fResult;
        }

        /// <summary>
        /// Unlike LookForOneTag, it moves before every attempt, including the first. Each attempt
        /// is a full WriteTagAndVerify, so a write may be sent several times before one verifies.
        /// </summary>
        public  bool HuntForTag(string hexDataToWrite, Segment segment, int startByte = 0, int numRFIDBytes = 0)
        {
            short nModifyHalt = 0;
            bool fResult = false;
            _trace.LogMsg("HuntForTag");

            for (int i = 0; i < Settings.Default.RFIDHuntAttempts; i++)
            {
                // With step s the passed values are -s, +2s, -3s, +4s and so on, clamped to the
                // short range before the cast.
                if (i % 2 > 0)
                {
                    int nStepVal = Settings.Default.RFIDHuntStepSize * (i + 1);
                    if (nStepVal > 32767)
                    {
                        nStepVal = 32767;
                    }
                    nModifyHalt = (short)nStepVal;
                }
                else
                {
                    int nStepVal = -(Settings.Default.RFIDHuntStepSize * (i + 1));
                    if (nStepVal < -32768)
                    {
                        nStepVal = -32768;
                    }
                    nModifyHalt = (short)nStepVal;
                }
                _lx500.MoveTag(nModifyHalt);
                if (WriteTagAndVerify(hexDataToWrite, segment, startByte, numRFIDBytes ))
                {
                    fResult = true;
                    break;
                }
            }
            _trace.LogMsg(String.Format("HuntForTag ({0})", fResult));

            return fResult;
        }

        /// <summary>
        /// Sends the raw text with SendRFIDData and does not wait for or check any reply. Success
        /// means only that the send call returned true.
        /// </summary>
        public  bool SendCmd(string cmd)
        {
            if (_lx500.SendRFIDData(cmd))
            {
                _trace.LogMsg("RFID: SendCmd succceeded on command: " + cmd);
                return true;
            }
            else
            {
                _trace.LogMsg("RFID: SendCmd failed on command: " + cmd);
            }
            return false;
        }

        /// <summary>
        /// Runs in two phases. If the paper is not at TOF, and a feed is requested or the paper is
        /// not already at RFID, it feeds and waits for TOF or PRESENT. It then asks for the RFID
        /// read position. Both waits end only on a state match, an error or cancelOperation, and
        /// have no time limit.
        /// </summary>
        public bool MoveToRFID(ref bool cancelOperation, bool fFeedToNext)
        {
            bool fSuccess = true;
            _trace.LogMsg(String.Format("MoveToRFID.  fFeedToNext={0}", fFeedToNext));

            // If it's not at TOF we will need to move the paper
            _lx500.GetStatus(false, true);
            // Paper already at TOF skips the feed and goes straight to the RFID move.
            if (!_lx500.PaperIsAtTOF)
            {
                if (fFeedToNext || !_lx500.PaperIsAtRFID)
                {
                    _trace.LogMsg("MoveToRFID: Doing paper feed");

                    _lx500.FeedPaper();
                    System.Threading.Thread.Sleep(500);  // Give SDK a chance to get the event
                    _lx500.WaitForPrinterIdle(20);

                    while (true)
                    {
                        if (cancelOperation)
                        {
                            _trace.LogMsg("MoveToRFID: User Cancelled during Move to RFID");
                            fSuccess = false;
                            break;
                        }

                        _lx500.GetStatus(false, true);

                        // Idle is required together with the position flag so that a sensor passed
                        // while still moving does not end the wait.
                        if ((_lx500.PrinterStatus == SystemStatus.Idle) && _lx500.PaperIsAtTOF)
                        {
                            _trace.LogMsg("MoveToRFID: Paper at TOF");
                            break;
                        }
                        else if ((_lx500.PrinterStatus == SystemStatus.Idle) && _lx500.PaperIsAtPresent)
                        {
                            _trace.LogMsg("MoveToRFID: Paper at PRESENT");
                            break;
                        }
                        else if (_lx500.HasErrors)
                        {
                            _trace.LogMsg("MoveToRFID: Error moving to PRESENT or TOF " + _lx500.ShowErrorWithPriority());
                            fSuccess = false;
                            break;
                        }

                        Thread.Sleep(250);

                    }
                }
            }
            // Runs even when the feed phase failed.
            System.Threading.Thread.Sleep(250);  // Give SDK a chance to get the event
            if ( fSuccess)
            {
                _trace.LogMsg("-->Send Move to RFID request");

                _lx500.MoveToRFIDRead();
                // This loop reads PrinterStatus and the position flags without calling GetStatus
                // itself.
                while (true)
                {
                    if (cancelOperation)
                    {
                        _trace.LogMsg("MoveToRFID: User Cancelled during Move to RFID");
                        fSuccess = false;
                        break;
                    }
                    else if ((_lx500.PrinterStatus == SystemStatus.Idle) && _lx500.PaperIsAtRFID)
                    {
                        _trace.LogMsg("MoveToRFID: Paper at RFID");
                        break;
                    }
                    else if (_lx500.HasErrors)
                    {
                        _trace.LogMsg("MoveToRFID: Error moving to RFID " + _lx500.ShowErrorWithPriority());
                        fSuccess = false;
                        break;
                    }

                    Thread.Sleep(250);

                }
            }
            _trace.LogMsg(String.Format("MoveToRFID returning ({0})", fSuccess));
            return fSuccess;
        }
        #endregion
    
       #region Class Variables
        /// <summary>
        /// Prompt text passed as the expected reply for every RFIDCmd call.
        /// </summary>
        private readonly string _responseOK = "OK>";
        private readonly TracerST _trace;
        /// <summary>
        /// Shared by every command and move in this class; it is set only in the constructor.
        /// </summary>
        private IRX500Printer  _lx500;

        #endregion
    }
}

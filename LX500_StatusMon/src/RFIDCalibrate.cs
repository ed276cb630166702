using System.Collections;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using LX500_StatusMon.Properties;

namespace LX500_StatusMon
{
    /// <summary>
    /// Finds the RFID offset and the antenna strength at which the label's tag reads, then
    /// verifies a read and a write. The result of the last run is kept for GetCalResultString.
    /// </summary>
    class RFIDCalibrate
    {
        public enum CalibrateState
        {
            CalibrateInitial,
            CalibratePosition,
            CalibrateAntennaStrength,
            CalibrateVerifyRead,
            CalibrateVerifyWrite,
            CalibrateComplete,
        }

        public delegate void CalibrateStateChangeDelegate(CalibrateState state);

        /// <summary>
        /// Called from the calibrating thread as each step starts.
        /// </summary>
        public CalibrateStateChangeDelegate CalibrateStateChange;

        private static string _lastResult;

        private readonly TracerST _trace;
        private readonly IRX500Printer _lx500;
        private readonly RFIDCmd _rfidCmd;

        public RFIDCalibrate(IRX500Printer lx500)
        {
            _trace = TracerST.Instance;
            _lx500 = lx500;
            _rfidCmd = new RFIDCmd(lx500);
        }

        public static string GetCalResultString()
        {
            return _lastResult ?? StringHandlerST.Instance.Get("RFIDCalibrateNone");
        }

        public bool Calibrate()
        {
            bool fCancel = false;
            int strength = 0;
            SetState(CalibrateState.CalibrateInitial);
            _lx500.GetStatus(false, true);
            bool fSuccess = _lx500.PaperIsAtRFID || _rfidCmd.MoveToRFID(ref fCancel, false);

            // Each step is reported and run only while the steps before it succeeded.
            fSuccess = fSuccess && SetState(CalibrateState.CalibratePosition) && FindPosition();
            fSuccess = fSuccess && SetState(CalibrateState.CalibrateAntennaStrength) && FindStrength(ref strength);
            fSuccess = fSuccess && SetState(CalibrateState.CalibrateVerifyRead) && _rfidCmd.ReadTags().Count == 1;
            ArrayList tags = new ArrayList();
            fSuccess = fSuccess && SetState(CalibrateState.CalibrateVerifyWrite) && _rfidCmd.WriteTestTag(0, ref tags);

            _lx500.GetStatus(false, true);
            _lastResult = fSuccess
                ? string.Format(StringHandlerST.Instance.Get("RFIDCalibrateResult"), _lx500.RFIDAntennaOffset, strength)
                : StringHandlerST.Instance.Get("RFIDCalibrateFailed");
            _trace.LogMsg($"RFIDCalibrate: ({fSuccess}) offset {_lx500.RFIDAntennaOffset}, strength {strength}");
            SetState(CalibrateState.CalibrateComplete);
            return fSuccess;
        }

        /// <summary>
        /// Moves the label back and forth in growing steps, as RFIDCmd.HuntForTag does, until a
        /// tag reads, and makes that place the RFID position.
        /// </summary>
        private bool FindPosition()
        {
            int moved = 0;
            for (int i = 0; i < Settings.Default.RFIDHuntAttempts; i++)
            {
                if (_rfidCmd.ReadTags().Count > 0)
                {
                    return _lx500.SetRFIDOffset((short)(_lx500.RFIDAntennaOffset + moved));
                }
                short step = (short)((i % 2 > 0 ? 1 : -1) * Settings.Default.RFIDHuntStepSize * (i + 1));
                _lx500.MoveTag(step);
                moved += step;
            }
            return false;
        }

        /// <summary>
        /// Raises the antenna strength from the lowest until exactly one tag reads; when none
        /// does, the strength it had is set back.
        /// </summary>
        private bool FindStrength(ref int strength)
        {
            int original = 0;
            _rfidCmd.GetAntennaStrength(ref original);
            for (strength = RFIDCmd.MinPowerDB; strength <= RFIDCmd.MaxPowerDB; strength++)
            {
                if (_rfidCmd.SetAntennaStrength(strength) && _rfidCmd.ReadTags().Count == 1)
                {
                    return true;
                }
            }
            _rfidCmd.SetAntennaStrength(original);
            return false;
        }

        private bool SetState(CalibrateState state)
        {
            _trace.LogMsg("RFIDCalibrate: " + state);
            CalibrateStateChange?.Invoke(state);
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using ElreVel.PrinterLibrary;
using ElreVel.Logging;

namespace LX500_StatusMon
{
    /// <summary>
    /// Base of the guided cartridge procedures: a list of pages, each with the printer action its
    /// Next button runs. When the action fails the page's failure text is shown and Next tries the
    /// action again. The last page says the procedure is done.
    /// </summary>
    internal abstract class InstructionHandler
    {
        /// <summary>
        /// Seconds a wait for the carrier or the cartridge lasts before the user is asked to try again.
        /// </summary>
        protected const int WaitSeconds = 30;

        private class Step
        {
            public string[] Lines;
            public Func<bool> Action;       // run by Next; null just goes on
            public string[] FailLines;
            public Func<bool> When;         // null, or false to skip the page
            public string SpecialText;      // Special runs the previous page's action again
        }

        protected readonly ILX500Printer _printer;
        protected readonly TracerST _trace = TracerST.Instance;
        private readonly List<Step> _steps = new List<Step>();
        private int _current;

        private InstructionGuiUpdate _guiUpdate;
        private InstructionButtonUpdate _buttonUpdate;
        private InstructionSpecialButtonUpdate _specialButtonUpdate;
        private InstructionCancelButtonUpdate _cancelButtonUpdate;

        protected InstructionHandler(ILX500Printer printer)
        {
            _printer = printer;
        }

        public void SetGuiDelegates(InstructionGuiUpdate guiUpdate, InstructionButtonUpdate buttonUpdate,
                                    InstructionSpecialButtonUpdate specialButtonUpdate, InstructionCancelButtonUpdate cancelButtonUpdate)
        {
            _guiUpdate = guiUpdate;
            _buttonUpdate = buttonUpdate;
            _specialButtonUpdate = specialButtonUpdate;
            _cancelButtonUpdate = cancelButtonUpdate;
        }

        protected void AddStep(string[] lines, Func<bool> action = null, string failLine = null, Func<bool> when = null, string specialText = null)
        {
            _steps.Add(new Step { Lines = lines, Action = action, FailLines = new[] { failLine, "InstrTryAgain" }, When = when, SpecialText = specialText });
        }

        public void Start()
        {
            _trace.LogMsg(GetType().Name + " started");
            _current = 0;
            Show(_steps[0].Lines);
        }

        public void Next()
        {
            Step step = _steps[_current];
            if (step.Action != null && !step.Action())
            {
                _trace.LogError(GetType().Name + ": step " + _current + " did not complete");
                Show(step.FailLines);
                return;
            }

            do
                _current++;
            while (_current < _steps.Count - 1 && _steps[_current].When != null && !_steps[_current].When());
            Show(_steps[_current].Lines);
        }

        public bool IsFinished()
        {
            return _current == _steps.Count - 1;
        }

        public void SpecialButton()
        {
            if (_steps[_current].SpecialText != null)
            {
                _current--;
                Next();
            }
        }

        /// <summary>
        /// Nothing is left half set in the printer; the status is read again so the tabs show the
        /// state the user left it in (an open cover, a cartridge still to be aligned).
        /// </summary>
        public void CancelButton()
        {
            _trace.LogMsg(GetType().Name + " cancelled at step " + _current);
            _printer.GetStatus();
        }

        private void Show(string[] lines)
        {
            bool last = IsFinished();
            string specialText = _steps[_current].SpecialText;
            _guiUpdate(lines, "");
            _buttonUpdate(last ? "Finish" : "Next", true);
            _specialButtonUpdate(specialText, specialText != null);
            _cancelButtonUpdate("Cancel", !last);
        }

        //
        // Printer actions
        //
        private bool Bail()
        {
            return _printer.PrinterOffline;
        }

        protected bool CarrierAtInstallPosition()
        {
            return _printer.WaitForCartridgeStatus(Bail, CartridgeStatus.PenInInstallPosition, WaitSeconds);
        }

        /// <summary>
        /// The carrier leaves the install position when the cover is closed; only then is the
        /// cartridge checked, so the old cartridge is not taken for the new one.
        /// </summary>
        protected bool CartridgeDetected()
        {
            return _printer.WaitForCartridgeStatus(Bail, CartridgeStatus.PenInInstallPosition, WaitSeconds, false)
                && _printer.WaitForCartridgeStatus(Bail, CartridgeStatus.PenDetectedAndGood, WaitSeconds);
        }

        protected bool Align()
        {
            return _printer.AlignPrinter() && _printer.MonitorForBusyCompletion();
        }

        protected bool Clean()
        {
            return _printer.CleanPrinter() && _printer.MonitorForBusyCompletion();
        }
    }

    /// <summary>
    /// Open the cover, swap the cartridge, close the cover, then align when the printer asks for it.
    /// </summary>
    internal class ChangeCartridgeHandler : InstructionHandler
    {
        public ChangeCartridgeHandler(ILX500Printer printer)
            : this(printer, false)
        {
        }

        /// <summary>
        /// On the first setup a cartridge is inserted rather than swapped, and the printhead is
        /// always aligned.
        /// </summary>
        protected ChangeCartridgeHandler(ILX500Printer printer, bool firstTime)
            : base(printer)
        {
            AddStep(new[] { "InstrOpenCover", "InstrPressNext" }, CarrierAtInstallPosition, "InstrCarrierNotReady");
            AddStep(new[] { firstTime ? "InstrInsertCartridge" : "InstrSwapCartridge", "InstrCloseCover", "InstrPressNext" },
                    CartridgeDetected, "InstrCartridgeNotDetected");
            AddStep(new[] { "InstrAlign", "InstrPressNext" }, Align, "InstrAlignFailed",
                    firstTime ? (Func<bool>)null : () => _printer.IsAlignmentNeeded);
            AddStep(new[] { "InstrCartridgeDone" });
        }
    }

    internal class FirstTimeSetupHandler : ChangeCartridgeHandler
    {
        public FirstTimeSetupHandler(ILX500Printer printer)
            : base(printer, true)
        {
        }
    }

    internal class AlignmentHandler : InstructionHandler
    {
        public AlignmentHandler(ILX500Printer printer)
            : base(printer)
        {
            AddStep(new[] { "InstrAlign", "InstrPressNext" }, Align, "InstrAlignFailed");
            AddStep(new[] { "InstrAlignDone" }, specialText: "AlignAgain");
        }
    }

    internal class CleanCartridgeHandler : InstructionHandler
    {
        public CleanCartridgeHandler(ILX500Printer printer)
            : base(printer)
        {
            AddStep(new[] { "InstrClean", "InstrPressNext" }, Clean, "InstrCleanFailed");
            AddStep(new[] { "InstrCleanDone" }, specialText: "CleanAgain");
        }
    }
}

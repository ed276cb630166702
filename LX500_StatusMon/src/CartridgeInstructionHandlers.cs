/*
 * Only one handler is held at a time: a Start method creates it when no procedure is active, gives
 * it the four callbacks stored at construction, and starts it. Later Next, Special and Cancel
 * calls go to that handler only while IsActive is true. IsActive goes back to false when a Next
 * press finds the handler finished, or on Cancel.
 */
using System.Windows;
using ElreVel.PrinterLibrary;
using ElreVel.Logging;

namespace LX500_StatusMon
{
    // Delegates
    internal delegate void InstructionGuiUpdate(string[] instructionText, string instructionImage);
    /// <summary>
    /// Each button callback takes a string key for the caption and whether the button is shown; the
    /// receiving control looks the key up.
    /// </summary>
    internal delegate void InstructionButtonUpdate(string buttonText, bool bShow);
    internal delegate void InstructionSpecialButtonUpdate(string buttonText, bool bShow);
    internal delegate void InstructionCancelButtonUpdate(string buttonText, bool bShow);


    /// <summary>
    /// Runs one guided cartridge procedure at a time and passes the control's callbacks to the
    /// handler for it.
    /// </summary>
    internal class CartridgeInstructionController
    {
        /// <summary>
        /// The handler is not cleared when a procedure ends; it is only called while IsActive is
        /// true, so an ended handler is never driven again.
        /// </summary>
        InstructionHandler _instructionHandler;
        InstructionGuiUpdate _instructionGuiUpdate;
        InstructionButtonUpdate _instructionButtonUpdate;
        InstructionSpecialButtonUpdate _instructionSpecialButtonUpdate;
        InstructionCancelButtonUpdate _instructionCancelButtonUpdate;
        ILX500Printer _printer;

        public bool IsActive { get; private set; }

        //
        // Cartridge instructions controller
        //
        public CartridgeInstructionController(InstructionGuiUpdate instructionGuiUpdate,
                                              InstructionButtonUpdate instructionButtonUpdate,
                                              InstructionSpecialButtonUpdate instructionSpecialButtonUpdate,
                                              InstructionCancelButtonUpdate instructionCancelButtonUpdate,
                                              ILX500Printer printer)
        {
            _instructionGuiUpdate = instructionGuiUpdate;
            _instructionButtonUpdate = instructionButtonUpdate;
            _instructionSpecialButtonUpdate = instructionSpecialButtonUpdate;
            _instructionCancelButtonUpdate = instructionCancelButtonUpdate;
            _printer = printer;
            // Nothing runs until a Start method is called, so Next, Special and Cancel do nothing
            // at first.
            IsActive = false;
        }

        //
        // Execute Instructions
        //

        public void StartChangeCartridge()
        {
            // A Start call while a procedure is running is ignored, so a second press cannot
            // replace the running handler.
            if (!IsActive)
            {
                IsActive = true;
                // The delegates must be set before Start, since starting may already update the
                // display.
                _instructionHandler = new ChangeCartridgeHandler(_printer);
                _instructionHandler.SetGuiDelegates(_instructionGuiUpdate, _instructionButtonUpdate, _instructionSpecialButtonUpdate, _instructionCancelButtonUpdate);
                _instructionHandler.Start();
            }
        }

        /// <summary>
        /// Follows the same steps as StartChangeCartridge with the alignment handler.
        /// </summary>
        public void StartAlignment()
        {
            if (!IsActive)
            {
                IsActive = true;
                _instructionHandler = new AlignmentHandler(_printer);
                _instructionHandler.SetGuiDelegates(_instructionGuiUpdate, _instructionButtonUpdate, _instructionSpecialButtonUpdate, _instructionCancelButtonUpdate);
                _instructionHandler.Start();
            }
        }

        public void StartClean()
        {
            if (!IsActive)
            {
                IsActive = true;
                _instructionHandler = new CleanCartridgeHandler(_printer);
                _instructionHandler.SetGuiDelegates(_instructionGuiUpdate, _instructionButtonUpdate, _instructionSpecialButtonUpdate, _instructionCancelButtonUpdate);
                _instructionHandler.Start();
            }
        }

        /// <summary>
        /// Used by the control's first-install path; a running procedure blocks it in the same way.
        /// </summary>
        public void StartFirstTimeInstall()
        {
            if (!IsActive)
            {
                IsActive = true;
                _instructionHandler = new FirstTimeSetupHandler(_printer);
                _instructionHandler.SetGuiDelegates(_instructionGuiUpdate, _instructionButtonUpdate, _instructionSpecialButtonUpdate, _instructionCancelButtonUpdate);
                _instructionHandler.Start();
            }
        }

        //
        // Handle Next and Special buttons
        //
        public bool HandleNextButton()
        {
            bool rValue = false;

            if (IsActive)
            {
                // The finished check comes before Next, so the press after the last step ends the
                // procedure without calling Next again. For a finished handler this returns true;
                // otherwise it advances one step and returns false.
                if (_instructionHandler.IsFinished())
                {
                    IsActive = false;
                    rValue = true;
                }
                else
                    _instructionHandler.Next();

            }

            // False is returned both when inactive and when a step was advanced, so callers cannot
            // tell these two cases apart.
            return rValue;
        }

        /// <summary>
        /// Returns false and does nothing when no procedure is active.
        /// </summary>
        public bool HandleSpecialButton()
        {
            bool rValue = false;
            if (IsActive)
            {
                _instructionHandler.SpecialButton();
                rValue = true;
            }

            return rValue;
        }

        /// <summary>
        /// Always returns true; the handler is told to cancel only when a procedure is active.
        /// </summary>
        public bool Cancel()
        {
            if (IsActive)
            {
                _instructionHandler.CancelButton();
                // Cleared only after the handler's cancel has run, so the handler is still the
                // active one while it cancels.
                IsActive = false;
            }

            return true;
        }
    }
}

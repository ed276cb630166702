/*
 * Walks CartridgeInstructionController through its change-cartridge, first-install, align, clean
 * and cancel procedures, with Stub settings for cover, cartridge, alignment and paper acting for
 * the user between button presses. The controller reports through four callbacks: a page's lines
 * and image, then the Next, special and Cancel button texts with whether each is shown. The test
 * keeps the first line of each page, the last Next and special texts and whether Cancel shows.
 * After a procedure, a status read checks what it left on the printer.
 */
using System.Collections.Generic;
using System.Linq;
using ElreVel.PrinterLibrary;
using Xunit;

namespace LX500_StatusMon.Tests
{
    /// <summary>
    /// The cartridge procedures through CartridgeInstructionController on the printer stand-in;
    /// the stand-in's cover and cartridge play the user's hands.
    /// </summary>
    [Collection("Printer")]
    public class CartridgeProcedureTests
    {
        readonly List<string> _pages = new List<string>();     // first line of each page shown
        string _nextText, _specialText;
        bool _cancelShown;
        readonly LX500Printer _printer;
        readonly CartridgeInstructionController _controller;

        public CartridgeProcedureTests()
        {
            Stub.Set("reset", "");
            _printer = new LX500Printer("LX500");
            _controller = Controller(_printer);
        }

        /// <summary>
        /// Builds a controller for any printer, so one test can use a name that reads as offline; a
        /// hidden special button is recorded as null.
        /// </summary>
        CartridgeInstructionController Controller(ILX500Printer printer)
        {
            return new CartridgeInstructionController(
                (lines, image) => { Shown(lines); _pages.Add(lines[0]); },
                (text, show) => { Shown(text); _nextText = text; },
                (text, show) => _specialText = show ? text : null,
                (text, show) => { Shown(text); _cancelShown = show; },
                printer);
        }

        /// <summary>
        /// Fails the test when a key has no string in the application's resources, so every page
        /// line and button text passed out must be a resource key.
        /// </summary>
        static void Shown(params string[] keys)
        {
            foreach (string key in keys)
                Assert.NotNull(Properties.Resources.ResourceManager.GetString(key));
        }

        /// <summary>
        /// A false return from Next means the procedure goes on; the page it moved to must start
        /// with the given line.
        /// </summary>
        void Next(string expectedFirstLine)
        {
            Assert.False(_controller.HandleNextButton());
            Assert.Equal(expectedFirstLine, _pages.Last());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChangeCartridgeInstallsAndAlignsOnlyWhenNeeded(bool newCartridge)
        {
            _controller.StartChangeCartridge();
            Assert.Equal("InstrOpenCover", _pages.Last());
            Stub.Set("cover", "1");
            Next("InstrSwapCartridge");
            if (newCartridge)
                Stub.Set("cartridge", ((int)CartridgeType.PigmentDXL).ToString());
            Stub.Set("cover", "0");
            // Only a changed cartridge type, Lotus to PigmentDXL here, adds the InstrAlign page;
            // closing the cover on the same cartridge goes straight to InstrCartridgeDone.
            if (newCartridge)
                Next("InstrAlign");
            Next("InstrCartridgeDone");
            Assert.Equal("Finish", _nextText);
            Assert.False(_cancelShown);
            // On the last page Next reads Finish and Cancel is hidden; pressing it returns true
            // and ends the procedure.
            Assert.True(_controller.HandleNextButton());
            Assert.False(_controller.IsActive);

            // A fresh status read shows the cartridge left in place, no alignment pending and no
            // error.
            Assert.True(_printer.GetStatus(false));
            Assert.Equal(newCartridge ? CartridgeType.PigmentDXL : CartridgeType.Lotus, _printer.CartridgeInstalled);
            Assert.False(_printer.IsAlignmentNeeded);
            Assert.Equal(LX500Error.None, _printer.ShowErrorWithPriority());
        }

        [Fact]
        public void FirstTimeSetupAlwaysAligns()
        {
            _controller.StartFirstTimeInstall();
            Stub.Set("cover", "1");
            Next("InstrInsertCartridge");
            Stub.Set("cover", "0");
            Next("InstrAlign");
            Next("InstrCartridgeDone");
            Assert.True(_controller.HandleNextButton());
        }

        [Fact]
        public void AlignAndCleanFinishAndOfferToRepeat()
        {
            // Setting alignment to 1 before each run makes the printer ask for one; the done page
            // offers AlignAgain on the special button, which returns true and runs the alignment
            // again.
            Stub.Set("alignment", "1");
            _controller.StartAlignment();
            Next("InstrAlignDone");
            Assert.Equal("AlignAgain", _specialText);
            Assert.True(_printer.GetStatus(false));
            Assert.False(_printer.IsAlignmentNeeded);
            Stub.Set("alignment", "1");
            Assert.True(_controller.HandleSpecialButton());
            Assert.Equal("InstrAlignDone", _pages.Last());
            Assert.True(_printer.GetStatus(false));
            Assert.False(_printer.IsAlignmentNeeded);
            Assert.True(_controller.HandleNextButton());

            // Cleaning is judged by the cyan spit counter rising.
            ulong spitsBefore = _printer.CyanSpitsUsed;
            _controller.StartClean();
            Assert.Equal("InstrClean", _pages.Last());
            Next("InstrCleanDone");
            Assert.Equal("CleanAgain", _specialText);
            Assert.True(_controller.HandleNextButton());
            Assert.True(_printer.GetStatus(false));
            Assert.True(_printer.CyanSpitsUsed > spitsBefore);
            Assert.Equal(LX500Error.None, _printer.ShowErrorWithPriority());
        }

        [Fact]
        public void AlignWithPaperOutShowsTheFailure()
        {
            Stub.Set("alignment", "1");
            Stub.Set("paper", "0");
            _controller.StartAlignment();
            // With paper out the alignment ends on InstrAlignFailed and alignment is still needed.
            Next("InstrAlignFailed");
            Assert.True(_printer.IsAlignmentNeeded);
        }

        [Fact]
        public void SecondStartIsIgnoredAndCancelEndsTheProcedure()
        {
            _controller.StartChangeCartridge();
            Stub.Set("cover", "1");
            Next("InstrSwapCartridge");
            // A start while a procedure is active adds no page; after Cancel both buttons return
            // false and show nothing, and a new start works again.
            _controller.StartClean();
            Assert.Equal(2, _pages.Count);

            Assert.True(_controller.Cancel());
            Assert.False(_controller.IsActive);
            Assert.False(_controller.HandleNextButton());
            Assert.False(_controller.HandleSpecialButton());
            Assert.Equal(2, _pages.Count);

            Stub.Set("cover", "0");
            Assert.True(_printer.GetStatus(false));
            Assert.Equal(LX500Error.None, _printer.ShowErrorWithPriority());
            _controller.StartClean();
            Assert.Equal("InstrClean", _pages.Last());
        }

        [Fact]
        public void FailedWaitShowsTheFailureAndNextTriesAgain()
        {
            // An unreachable printer makes the carrier wait fail: InstrCarrierNotReady shows with
            // Next and Cancel, and each Next tries again and shows that page again.
            CartridgeInstructionController controller = Controller(new LX500Printer("NoSuchPrinter"));
            controller.StartChangeCartridge();
            Assert.False(controller.HandleNextButton());
            Assert.Equal("InstrCarrierNotReady", _pages.Last());
            Assert.Equal("Next", _nextText);
            Assert.True(_cancelShown);
            Assert.False(controller.HandleNextButton());
            Assert.Equal(new[] { "InstrOpenCover", "InstrCarrierNotReady", "InstrCarrierNotReady" }, _pages);
        }
    }
}

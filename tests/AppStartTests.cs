/*
 * Feeds ErrorHandlerController.ProcessError a sequence of printer errors and checks the two flags
 * it returns: whether to show the error tab and whether to disable the other tabs. Both ref flags
 * start true on every call. The controller keeps state between calls, so each assertion depends on
 * the calls before it. One fake tab's Allow field decides whether error handling may take over.
 * The last test checks the texts of every LX500Error value.
 */
using System;
using System.Collections.Generic;
using ElreVel.PrinterLibrary;
using Xunit;

namespace LX500_StatusMon.Tests
{
    /// <summary>
    /// The main window's error rules (ErrorHandlerController with the real PrintHelper on the
    /// spooler stand-in) and the error texts of the error page.
    /// </summary>
    [Collection("Printer")]
    public class AppStartTests : IDisposable
    {
        private class FakeTab : ITabItem
        {
            public bool Allow = true;
            public bool AllowErrorHandling() { return Allow; }
            public void UpdateStrings() { }
        }

        private readonly FakeTab _tab = new FakeTab();
        private readonly ErrorHandlerController _controller;

        public AppStartTests()
        {
            Stub.Set("reset", "1");
            _controller = new ErrorHandlerController(new List<ITabItem> { _tab });
        }

        public void Dispose()
        {
            Stub.Set("reset", "1");
        }

        /// <summary>
        /// Returns the pair (show error tab, disable tabs), so each call's result can be compared
        /// with a Tuple.Create value.
        /// </summary>
        private Tuple<bool, bool> Process(LX500Error error)
        {
            bool fActivateErrorTab = true;
            bool fDisableTabs = true;
            _controller.ProcessError(error, ref fActivateErrorTab, ref fDisableTabs);
            return Tuple.Create(fActivateErrorTab, fDisableTabs);
        }

        [Fact]
        public void NewErrorShowsTheErrorTabOnceAndDisablesTheTabsWhileItLasts()
        {
            Assert.Equal(Tuple.Create(false, false), Process(LX500Error.None));
            Assert.Equal(Tuple.Create(true, true), Process(LX500Error.PaperOut));
            // Repeating the same error keeps the tabs disabled but does not show the error tab
            // again; a different error such as CoverIsOpen counts as new, and None clears both
            // flags.
            Assert.Equal(Tuple.Create(false, true), Process(LX500Error.PaperOut));
            Assert.Equal(Tuple.Create(true, true), Process(LX500Error.CoverIsOpen));
            Assert.Equal(Tuple.Create(false, false), Process(LX500Error.None));
        }

        [Fact]
        public void ErrorHeldWhileATabRefusesIsShownOnceHandlingIsAllowed()
        {
            _tab.Allow = false;
            // While the tab refuses, the error still disables the tabs but the error tab waits; it
            // shows on the first call after Allow is true again, and not after that.
            Assert.Equal(Tuple.Create(false, true), Process(LX500Error.CoverIsOpen));
            Assert.Equal(Tuple.Create(false, true), Process(LX500Error.CoverIsOpen));
            _tab.Allow = true;
            Assert.Equal(Tuple.Create(true, true), Process(LX500Error.CoverIsOpen));
            Assert.Equal(Tuple.Create(false, true), Process(LX500Error.CoverIsOpen));
        }

        [Fact]
        public void AlignmentNeededShowsTheErrorTabButNeverDisablesTheTabs()
        {
            // AlignmentNeeded shows the error tab once and never disables the tabs, even right
            // after an error that a refusing tab held back.
            Assert.Equal(Tuple.Create(true, false), Process(LX500Error.AlignmentNeeded));
            Assert.Equal(Tuple.Create(false, false), Process(LX500Error.AlignmentNeeded));
            _tab.Allow = false;
            Assert.Equal(Tuple.Create(false, true), Process(LX500Error.PaperOut));
            Assert.Equal(Tuple.Create(false, false), Process(LX500Error.AlignmentNeeded));
        }

        [Fact]
        public void UserJobsInTheQueueShowTheErrorTabWhileHandlingIsAllowed()
        {
            // The printer's error holds the application's job in the spooler queue.
            Stub.Set("error", "128");
            Stub.Set("job", "Labels.pdf,3");
            // While a user job is held in the queue, the error tab shows on every call that
            // handling is allowed, whatever the error; the disable flag still follows the error
            // itself.
            Assert.Equal(Tuple.Create(true, true), Process(LX500Error.None));
            Assert.Equal(Tuple.Create(true, true), Process(LX500Error.None));
            Assert.Equal(Tuple.Create(true, false), Process(LX500Error.AlignmentNeeded));
            Assert.Equal(Tuple.Create(true, false), Process(LX500Error.AlignmentNeeded));
            _tab.Allow = false;
            Assert.Equal(Tuple.Create(false, false), Process(LX500Error.None));

            // Once the error clears the job prints and the queue is empty.
            Stub.Set("error", "0");
            _tab.Allow = true;
            Assert.Equal(Tuple.Create(false, false), Process(LX500Error.None));
        }

        [Fact]
        public void EveryErrorHasATitleAndADescription()
        {
            StringHandlerST.Instance.ResManager = Properties.Resources.ResourceManager;
            foreach (LX500Error error in Enum.GetValues(typeof(LX500Error)))
            {
                string title = "";
                string description = "";
                ErrorHelper.GetDetails(error, ref title, ref description);
                // An empty or "Unknown" text, or a title equal to its description, fails the test
                // for that error.
                Assert.False(string.IsNullOrEmpty(title) || title == "Unknown", error + " title");
                Assert.False(string.IsNullOrEmpty(description) || description == "Unknown", error + " description");
                Assert.NotEqual(title, description);
            }
        }
    }
}

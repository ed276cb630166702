using System.Collections.Generic;
using ElreVel.PrinterLibrary;

namespace LX500_StatusMon
{
    class ErrorHandlerController
    {
        private LX500Error _previousUpdateUIStatus;
        private LX500Error _ignoredUpdateUIStatus;
        private readonly List<ITabItem> _tabList;

        public ErrorHandlerController(List<ITabItem> tabList)
        {
            _tabList = tabList;
        }

        private bool AllowErrorHandling()
        {
            // A single tab refusing error handling blocks it for all tabs; an empty list allows
            // it.
            bool fAllowErrorHandling = true;
            foreach (var tabItem in _tabList)
            {
                if (!tabItem.AllowErrorHandling())
                {
                    fAllowErrorHandling = false;
                }
            }
            return fAllowErrorHandling;
        }

        private int GetNumUserJobs()
        {
            int numUserJobs = 0;
            PrintHelper.GetNumberOfPrintJobs(Properties.Settings.Default.PrinterName, ref numUserJobs);
            return numUserJobs;
        }

        // This routine will activate the error tab if certain conditions are met. The idea is that user feedback is important when there is an issue
        //   with the printer. We will want the Error tab to show up at certain times but perhaps not at other times based on internal condition of the
        //   app and printer.
        //
        // Things to consider: Low cartridge or printer error conditions that may require printer driver or maintenance mode. In these conditions
        //   the user needs to be aware of the issue. Also, we always want the alignment tab to remain selectable in case the printer needs an alignment.
        //   If user selects the alignment tab, all other tabs should be disabled until the alignment is done. A cartridge will be inserted after
        //   alignment so Tape tab can be used to set variables.
        public void ProcessError(LX500Error error, ref bool fActivateErrorTab, ref bool fDisableTabs)
        {
            // Both outputs are cleared first, so callers get only this call's decision.
            fActivateErrorTab = false;
            fDisableTabs = false;
            bool fAllowErrorHandling = AllowErrorHandling();

            if (LX500Error.None != error)
            {
                fDisableTabs = true;
                // If the error has changed, show the tab if appropriate.
                if (_previousUpdateUIStatus != error)
                {
                    if (fAllowErrorHandling)
                    {
                        fActivateErrorTab = true;
                    }
                    else
                    {
                        _ignoredUpdateUIStatus = error;
                    }
                }
                // If the error is the same and we are allowing error handling, show tab if it's the same as the ignored error.
                //   What this means is that a tab is still disabled due to an existing error. Once a new error is issued, we will want to show the
                //   tab once again. In this case, we need to show the tab if it differs from the previous error and we are not showing the tab. This cycle
                //   will continue if we keep going from one error condition to another and the tabs need control status (disabled) updated.
                else if (fAllowErrorHandling && (error == _ignoredUpdateUIStatus))
                {
                    fActivateErrorTab = true;
                }
                // Once handling is allowed the held error is dropped, so it triggers the tab only
                // once.
                if (fAllowErrorHandling)
                {
                    _ignoredUpdateUIStatus = LX500Error.None;
                }
            }

            // Alignment must stay reachable, so this error never disables the other tabs.
            if (LX500Error.AlignmentNeeded == error)
            {
                fDisableTabs = false;
            }

            if (!fActivateErrorTab)
            {
                // Check if there are print jobs in the printer queue. If so, activate the error tab.
                if (fAllowErrorHandling && GetNumUserJobs() > 0)
                {
                    fActivateErrorTab = true;
                    fDisableTabs = LX500Error.AlignmentNeeded != error;
                }
            }

            // Stored last so the next call can tell whether the error changed.
            _previousUpdateUIStatus = error;
        }
    }
}

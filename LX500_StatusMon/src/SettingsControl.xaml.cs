/*
 * Settings page of a WPF status monitor for an LX500 printer, combining app preferences kept in
 * the shared application settings with values read from and written to the attached printer. When
 * the control loads, it copies the saved settings into the controls, fills the language list and
 * refreshes from the printer. ChangePrinter swaps the printer and forces a refresh. Each handler
 * either saves one setting at once or sends one value to the printer. Printer values are then read
 * back through SetStandardValue, so later refreshes can tell user edits from printer state. Long
 * printer calls set a wait cursor, and UIBusyDeactivate locks the controls until the call returns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElreVel.PrinterLibrary;
using Path = System.IO.Path;
using ElreVel.Logging;
using ElreVel.Utilities;
using LX500_StatusMon.Properties;
using Application = System.Windows.Application;

namespace LX500_StatusMon
{
  public partial class SettingsControl : System.Windows.Controls.UserControl, ITabItem 
  {
    #region Initialization
    
    private StringHandlerST _myString;

    #endregion

    /// <summary>
    /// Shared settings object; every handler that changes a value calls Save straight away, so
    /// nothing is held back until the page closes.
    /// </summary>
    private readonly LX500_StatusMon.Properties.Settings _appSettings = LX500_StatusMon.Properties.Settings.Default;
    private readonly LanguagesST _language;
    private readonly TracerST _trace;
    /// <summary>
    /// Callback the owner sets through the write-only LanguageChanged property; it is raised only
    /// after a new language has been stored and applied.
    /// </summary>
    private LanguageChangedDelegate _languageChanged;
    private TorlafenSupportReportST _torlafenReport;
    /// <summary>
    /// Set only in CheckForUpdates, just before the window is closed to install a new driver, and
    /// read through ClosingAppForUpdates.
    /// </summary>
    private bool _fClosingAppForUpdates;

    internal LanguageChangedDelegate LanguageChanged
    {
      set { _languageChanged = value; }
    }

    /// <summary>
    /// The singletons are fetched before InitializeComponent because control events raised while
    /// the XAML loads may already use them.
    /// </summary>
    public SettingsControl()
    {
      _language = LanguagesST.Instance;
      _myString = StringHandlerST.Instance;
      _trace = TracerST.Instance;
      _torlafenReport = TorlafenSupportReportST.Instance;
      _fUIDeactivated = false;

      InitializeComponent();
    }

    /// <summary>
    /// May be null until ChangePrinter supplies a printer; PrinterAttached is the null check that
    /// Update and AllowChangingRequireAlignment rely on.
    /// </summary>
    public ILX500Printer LX500 { get; private set; }
    private bool PrinterAttached => (LX500 != null);

    public bool ClosingAppForUpdates => _fClosingAppForUpdates;

    /// <summary>
    /// Passing null detaches the printer without a refresh; a real printer refreshes with
    /// newPrinter true, so any unsaved edits are replaced by that printer's values.
    /// </summary>
    public void ChangePrinter(ILX500Printer newLX500)
    {
      LX500 = newLX500;
      if (PrinterAttached)
        Update(true);       // Force reset of printer values
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Loaded can fire more than once, so the steps after this must tolerate repeats; nothing
      // runs in the designer or while the control is hidden.
      if (this.IsVisible && !DesignerProperties.GetIsInDesignMode(this))
      {
        CopyAppSettings();
        FillLanguages();
        Update();
      }
    }

    /// <summary>
    /// Copy saved application settings for this page
    /// </summary>
    void CopyAppSettings()
    {
      // Only whole days are shown; a stored span of 7 days and 1 minute (see
      // UpdateInterval_OnTextChanged) reads back as 7.
      UpdateInterval.Value = _appSettings.UpdateCheckSpan.Days;
      CheckBetaUpdates.IsChecked = _appSettings.BetaUpdates;
      CheckBoxShutdownAfterPrinting.IsChecked = _appSettings.ShutDownAfterPrinting;
      CheckBoxLaunchMinimizedDuringPrint.IsChecked = _appSettings.LaunchMinimizedDuringPrint;
    }

    /// <summary>
    /// Populate the languages defined in the languages enum
    /// </summary>
    private void FillLanguages()
    {
      // The list is only filled while nothing is selected, so a second Loaded does not add the
      // languages twice.
      if (comboBoxLanguage.SelectedIndex == -1)
      {
        foreach (Languages language in EnumUtil.ToEnumerable<Languages>())
          comboBoxLanguage.Items.Add(EnumUtil.GetEnumDescription(language));

        // The saved language is 1-based and 0 means not set, so 3 selects index 2 and 0 gives -1,
        // no selection. This relies on the list order matching the enum values offset by one.
        // Setting the index raises SelectionChanged, which sees an equal value and does not save
        // again.
        comboBoxLanguage.SelectedIndex = (_appSettings.Language - 1);       // -1 if LanguageNotSet
      }
    }

    /// <summary>
    /// Update the setting UI with the current printer values.
    /// On a new printer then force updated of any updatable values in
    /// the printer, as we have changed to this control for the new printer.
    /// </summary>
    /// <param name="newPrinter">If a new printer has changed from the last, then update any printer values</param>
    public void Update(bool newPrinter = false)
    {
      // While the UI is busy the alignment box stays disabled, so a refresh during
      // RequireAlignment_Click cannot re-enable it early.
      if (!_fUIDeactivated)
        CheckBoxRequireAlignment.IsEnabled = AllowChangingRequireAlignment;

      // Printer fields are shown only when the last status read succeeded; a printer that is
      // attached but unreadable is treated like no printer.
      if (PrinterAttached && LX500.LastStatusValid)
      {
        LabelFirmwareVersion.Content = string.Format("FW: {0} {1} ({2})    SN: {3}",
                        LX500.FirmwareVersion, LX500.FirmwareDate, LX500.PgaVersion, LX500.DeviceSerialNumber);

        // Enable the other tabs since we have printer
        ((TabItem)tabControl.Items[1]).IsEnabled = true;
        ((TabItem)tabControl.Items[2]).IsEnabled = true;

        // Only update Text display, if not in the middle of changing
        // That way user can keep their input as they step through to other tabs
        if (!SecondsBetweenSpit.IsDirty || newPrinter)
          SecondsBetweenSpit.SetStandardValue(LX500.SecondsBetweenSpits);
        if(!LabelsPerWipe.IsDirty || newPrinter)
          LabelsPerWipe.SetStandardValue(LX500.LabelsBetweenWipes);

        // The box means alignment is required, so it shows the inverse of the printer's suppress
        // flag.
        CheckBoxRequireAlignment.IsChecked = !LX500.SuppressAlignmentNeeded;

        if (!UsbSerialNumber.IsDirty || newPrinter)
        {
          // If the printer's string does not parse, the value stays 0, and only the last three
          // digits are kept, so "12345" shows as 345.
          int usbSerialNumber = 0;
          int.TryParse(LX500.USBSerialNumber, out usbSerialNumber);
          UsbSerialNumber.SetStandardValue(usbSerialNumber % 1000);
        }
      }
      else
      {
        // Only the Update and Cart tabs are disabled; the settings tab and the Advanced tab stay
        // available without a printer.
        LabelFirmwareVersion.Content = "FW: ?";

        // Disable other Tabs. Only allow options to update.
        ((TabItem)tabControl.Items[1]).IsEnabled = false;
        ((TabItem)tabControl.Items[2]).IsEnabled = false;
      }
    }

    /// <summary>
    /// Disable all buttons and cursors from selecting buttons on tabs when updating status and getting results
    /// </summary>
    /// <param name="fDisable">Deactivate the window or bring back to life...</param>
    bool _fUIDeactivated;
    /// <summary>
    /// Called in pairs around background work. Passing false restores the alignment box only when a
    /// printer without errors is attached, and re-enables the other listed controls
    /// unconditionally.
    /// </summary>
    private void UIBusyDeactivate(bool fDisable)
    {
      _fUIDeactivated = fDisable;

      if (fDisable)
        this.Cursor = System.Windows.Input.Cursors.Wait;
      else
        this.Cursor = System.Windows.Input.Cursors.Arrow;

      if(fDisable)
        CheckBoxRequireAlignment.IsEnabled = false;
      else
        CheckBoxRequireAlignment.IsEnabled = AllowChangingRequireAlignment;

      comboBoxLanguage.IsEnabled = !fDisable;
      SaveLogFiles.IsEnabled = !fDisable;
      UpdateInterval.IsEnabled = !fDisable;
      CheckUpdates.IsEnabled = !fDisable;
      CheckBetaUpdates.IsEnabled = !fDisable;
    }

    /// <summary>
    /// Get the product name for this assembly
    /// </summary>
    /// <returns>The name or if not set just LX500</returns>
    private string GetProductName()
    {
      string productName = "LX500";
      // Reads the product attribute of the entry assembly and uses the first match; without one
      // the default is kept.
      object[] CustomAttributes = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
      if (CustomAttributes.Length > 0)
        productName = (CustomAttributes[0] as AssemblyProductAttribute).Product;

      return productName;
    }

    private void SaveLogFiles_OnClick(object sender, EventArgs e)
    {
      _trace.LogMsg("Saving Log Files");
      // Save to Desktop in folder TorlafenReports/LX500/<product>_<date>. Will fail if no write permission, but we should see the desktop
      string reportPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\TorlafenReports\LX500\";
      // Each report gets its own folder named with the product, then month-day-year and 24-hour
      // time to the second, so repeated saves do not collide.
      string directoryName = reportPath + GetProductName() + "_" + DateTime.Now.ToString("MMddyyyy_HHmmss");
      string report_saved = "";
      string description = _myString.Get("UserReport");

      try
      {
        // Only the parent folder is created here; the timestamped folder name is passed to
        // GenerateReport.
        if (!System.IO.Directory.Exists(reportPath))
          System.IO.Directory.CreateDirectory(reportPath);

        this.Cursor = System.Windows.Input.Cursors.Wait;
        // report_saved receives the text shown to the user in the dialog below.
        _torlafenReport.GenerateReport(directoryName, description, out report_saved);
        this.Cursor = System.Windows.Input.Cursors.Arrow;

        FormMessageBox fmb = new FormMessageBox(report_saved, _myString.Get("SavingReport"), _myString.Get("OK"), MessageBoxResult.OK);
        fmb.ShowDialog(Window.GetWindow(this));
      }
      catch (System.UnauthorizedAccessException exc)        // Generally means can't write to the place we want to
      {
        // The cursor is restored in each catch because an exception from GenerateReport skips the
        // reset above; failures are only logged, not shown.
        this.Cursor = System.Windows.Input.Cursors.Arrow;
        _trace.LogException(exc, false);
      }
      catch (Exception exc)
      {
        this.Cursor = System.Windows.Input.Cursors.Arrow;
        _trace.LogError("Unable to create report on the Desktop: " + exc);
      }
    }

    public void SetInitialLanguage()
    {
      // 0 marks a first run: the language comes from the current culture but is not saved, so the
      // combo box stays empty until the user picks one.
      if (_appSettings.Language == 0)     // LanguageNotSet
      {
        _trace.LogMsg("Setting Language for first time - based on culture.");
        // Set the actual language right now for first time set, but not for every change...
        _language.SetCurrentCultureLanguage();
      }
      else
      {
        _trace.LogMsg("Setting Language according to last setting");
        _language.SetLanguage((Languages)_appSettings.Language);
      }
    }

    #region Event Handlers

    private void comboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      int index = comboBoxLanguage.SelectedIndex;
      if (index >= 0)
      {
        // Stored as index + 1 to match the 1-based setting. The equality check avoids saving and
        // raising the callback when the selection is set by code to the value already stored.
        if (_appSettings.Language != index + 1)
        {
          _appSettings.Language = index + 1;
          _appSettings.Save();
          _language.SetLanguage((Languages)_appSettings.Language);
          if(_languageChanged != null)
            _languageChanged();
        }
      }
    }

    /// <summary>
    /// Runs when more time than UpdateCheckSpan has passed since the last successful check, or when
    /// forced by the button or the alpha option. It is skipped while print jobs are queued, and it
    /// needs a fresh status before asking Updates. LastUpdateCheck is saved only after a check that
    /// succeeded, so a failed check is tried again on the next call.
    /// </summary>
    public void CheckForUpdates(bool fShuttingDown, bool buttonPressed, bool alphaUpdate)
    {
      Window w = Window.GetWindow(this);

      if ( (DateTime.Now - _appSettings.LastUpdateCheck > _appSettings.UpdateCheckSpan) || alphaUpdate || buttonPressed)
      {
        _trace.LogMsg("Checking for updates");
        if(!LX500.IsJobsInQueue())
        {
          _trace.LogMsg("No jobs in queue - proceed");
          this.Cursor = System.Windows.Input.Cursors.Wait;
          if( LX500.GetStatus(false) )
          {
            bool fNewDriverFound, fNewFirmwareFound;
            if ( Updates.CheckUpdates(LX500, alphaUpdate, fShuttingDown, out fNewDriverFound, out fNewFirmwareFound, w) )
            {
              _appSettings.LastUpdateCheck = DateTime.Now;     // Successfully checked for updates
              _appSettings.Save();

              // During shutdown the update result is left to the closing process, and nothing here
              // closes the window or shows a dialog.
              if (fShuttingDown)
              {
                _trace.LogMsg("already shutting down - let it continue");
                this.Cursor = null;
                return;    // Already shutting down - so just click along
              }

              // A driver without firmware closes the window to start the update; the flag lets the
              // owner see through ClosingAppForUpdates that the close is for updates.
              if (fNewDriverFound && !fNewFirmwareFound)  // Found a driver install without a firmware update
              {
                // All good to go, start the update process
                _fClosingAppForUpdates = true;           // The download was queued, so don't cancel the update
                this.Cursor = null;
                _trace.LogMsg("Updates to start - shutdown now.");
                w.Close();                                // Start the closing/updating process. 
                return;
              }
              else if (!fNewDriverFound && buttonPressed)
              {
                FormMessageBox fbm = new FormMessageBox(_myString.Get("UpdateNotNeeded"), _myString.Get("Update"), _myString.Get("OK"), MessageBoxResult.OK);
                fbm.ShowDialog(Window.GetWindow(this));
              }
            }
          }
          else
          {
            if (buttonPressed)
            {
              FormMessageBox fbm = new FormMessageBox(_myString.Get("UpdateNoStatus"), _myString.Get("Update"), _myString.Get("OK"), MessageBoxResult.OK);
              fbm.ShowDialog(Window.GetWindow(this));
            }
            _trace.LogMsg("LX500 maybe offline. Did not check for updates.");
          }
          // Setting the cursor to null brings back the inherited cursor instead of forcing Arrow.
          this.Cursor = null;
        }
        else
          _trace.LogMsg("Skipping update check because of job in the queue");

        _trace.LogMsg("Done checking for updates");
      }
    }

    private void CheckUpdates_OnClick(object sender, RoutedEventArgs e)
    {
      // Alt and Shift held together, with no other modifier, turn a button press into an alpha
      // update check.
      bool alphaUpdate = Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Shift);
      CheckForUpdates(false, true, alphaUpdate);
    }

    private void CheckBetaUpdates_OnChecked(object sender, RoutedEventArgs e)
    {
      // Only pops up when you set the check box from unchecked to checked
      if (!_appSettings.BetaUpdates)
      {
        FormMessageBox msg = new FormMessageBox(_myString.Get("BetaMessage"), _myString.Get("BetaTitle"),
            _myString.Get("OK"), MessageBoxResult.OK, _myString.Get("Cancel"), MessageBoxResult.Cancel);

        // Cancel clears the box, which raises the Unchecked handler; the value is then saved again
        // below as false.
        if (msg.ShowDialog(Window.GetWindow(this)) != MessageBoxResult.OK)
          CheckBetaUpdates.IsChecked = false;

        _appSettings.BetaUpdates = CheckBetaUpdates.IsChecked == true;
        _appSettings.Save();
        _trace.LogMsg("CheckBetaUpdates " + CheckBetaUpdates.IsChecked);
      }
    }

    private void CheckBetaUpdates_OnUnchecked(object sender, RoutedEventArgs e)
    {
      _appSettings.BetaUpdates = CheckBetaUpdates.IsChecked == true;
      _appSettings.Save();
      _trace.LogMsg("CheckBetaUpdates unchecked");
    }

    /// <returns>true if successfully changed</returns>
    private bool SetSuppressAlignmentNeeded(ILX500Printer printer, bool fSuppressAlignmentNeeded)
    {
      bool bSuccess = false;
      // Set the printer
      if ( printer.GetStatus(false) )
      {
        bSuccess = printer.SetSuppressAlignmentNeeded(fSuppressAlignmentNeeded);
        if (bSuccess)
        {
          System.Threading.Thread.Sleep(2000);

          // Now update the value
          if ( printer.GetStatus(false) )
          {
            // Make sure the printer actually did set the value
            if (fSuppressAlignmentNeeded && !printer.SuppressAlignmentNeeded)
              bSuccess = false;
            else if (!fSuppressAlignmentNeeded && printer.SuppressAlignmentNeeded)
              bSuccess = false;
          }
        }
      }

      return bSuccess;
    }

    private async void RequireAlignment_Click(object sender, RoutedEventArgs e)
    {
      bool bSuccess = false;
      // Read before Task.Run because the worker thread cannot touch the control. The click has
      // already toggled the box, so unchecked means suppress.
      bool fSuppressAlignment = CheckBoxRequireAlignment.IsChecked == false;

      UIBusyDeactivate(true);
      await Task.Run(() =>
      {
        bSuccess = SetSuppressAlignmentNeeded(LX500, fSuppressAlignment);
      });
      UIBusyDeactivate(false);

      // The box is not reverted on failure; the next Update sets it from the printer's state.
      if (!bSuccess)
        MessageBox.Show(_myString.Get("ErrorUpdatingRequireAlignmentMode"));
    }

    private void UpdateInterval_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      // Stores the chosen days plus one minute, for example 7 becomes 7.00:01:00; CopyAppSettings
      // reads back only the Days part.
      TimeSpan updateCheckSpan = new TimeSpan(UpdateInterval.Value,0,1,0);
      _appSettings.UpdateCheckSpan = updateCheckSpan;
      _appSettings.Save();
      _trace.LogMsg("UpdateInterval: " + updateCheckSpan);
    }

    private void NumericUpDownTextBoxInputHandler(object sender, TextCompositionEventArgs e)
    {
      // Marking the input handled drops any text that is not all numeric characters. char.IsNumber
      // also accepts non-ASCII digits.
      e.Handled = !NumbersOnly(e.Text);
    }

    private void NumericUpDownTextBoxPastingHandler(object sender, DataObjectPastingEventArgs e)
    {
      // Non-text pastes pass through unchanged; only text pastes are checked.
      if (!e.DataObject.GetDataPresent(typeof(string)))
        return;

      String text = (String)e.DataObject.GetData(typeof(String));

      if (NumbersOnly(text))
        return;
      else
        e.CancelCommand();
    }

    private static bool NumbersOnly(String text)
    {
      // An empty string counts as numbers only, since All is true for no characters.
      return text.All(c => char.IsNumber(c));
    }

    /// <summary>
    /// Selecting all text on focus, and on mouse capture below, lets a new number replace the old
    /// one instead of being appended.
    /// </summary>
    private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      TextBox textBox = e.OriginalSource as TextBox;
      textBox?.SelectAll();
    }

    private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
    {
      TextBox textBox = e.OriginalSource as TextBox;
      textBox?.SelectAll();
    }

    #endregion

    /// <summary>
    /// tell controls to update their strings
    /// </summary>
    public void UpdateStrings()
    {
      // Italian gets a smaller font for this label; other languages use 12.
      LabelUpdateInterval.FontSize = _language.GetCurrentLanguage() == Languages.Italian ? 10.667 : 12;
      LabelUpdateInterval.Text = _myString.Get("AutoUpdateFrequency");
      CheckUpdatesTextBlock.Text = _myString.Get("CheckUpdates");
      CheckBetaUpdates.Content = _myString.Get("CheckForBetaUpdates");
      SaveLogFilesTextBlock.Text = _myString.Get("SaveLogFiles");
      RequireAlignmentTextBlock.Text = _myString.Get("RequireAlignment");
      CheckBoxRequireAlignment.ToolTip = _myString.Get("RequireAlignmentTT");
      CheckBoxShutdownAfterPrinting.Content = _myString.Get("CloseAfterPrinting");
      CheckBoxLaunchMinimizedDuringPrint.Content = _myString.Get("LaunchMinimizedDuringPrint");
      LabelAppVersion.Content = _myString.Get("Version") + " " + Assembly.GetExecutingAssembly().GetName().Version;
      try
      {
        // Looking up the driver version can throw, for example if the driver file is absent, so
        // the label falls back to an unknown-driver string.
        LabelDriverVersion.Content = _myString.Get("Driver") + " " + WindowsPrinterBridge.GetPrinterDriverVersion(_appSettings.PrinterDriverDLL);
      }
      catch(Exception exc)
      {
        LabelDriverVersion.Content = _myString.Get("DriverUnknown");
        _trace.LogException(exc, false);
      }

      ((TabItem)tabControl.Items[1]).Header = _myString.Get("Update");
      ((TabItem)tabControl.Items[2]).Header = _myString.Get("Cart");
      ((TabItem)tabControl.Items[3]).Header = _myString.Get("Advanced");

      // Maintenance values
      SetLabelsPerWipe.Content = _myString.Get("Set");
      SetSecondsBetweenSpit.Content = _myString.Get("Set");
      SecondsBetweenSpitLabel.Text = _myString.Get("SecondsBetweenSpits");
      LabelsPerWipeLabel.Text = _myString.Get("LabelsPerWipe");
      SetAdvanced.Content = _myString.Get("Set");
      SetUsb.Content = _myString.Get("Set");
      ScanEveryXLabelsLabel.Text = _myString.Get("ScanEveryXLabels");
    }

    #region ITabItem
    /// <summary>
    /// The settings page always asks the host for full error handling.
    /// </summary>
    bool ITabItem.AllowErrorHandling()
    {
      return true;        // We want full error handling of the setup page
    }
    #endregion
    #region Helpers

    private bool AllowChangingRequireAlignment
    {
      // Changing alignment needs an attached printer that reports no errors; Update and
      // UIBusyDeactivate both use this rule.
      get { return PrinterAttached && !LX500.HasErrors; }
    }

    private void CheckBoxShutdownAfterPrinting_Click(object sender, RoutedEventArgs e)
    {
      _appSettings.ShutDownAfterPrinting = CheckBoxShutdownAfterPrinting.IsChecked == true;
      _appSettings.Save();
    }

    // maintenance
    private void SetSecondsBetweenSpit_Click(object sender, RoutedEventArgs e)
    {
      // Both maintenance values are logged, but only the spit timer is sent below.
      _trace.LogMsg(string.Format("Save Maintenance values. LabelsPerWipe={0}  SecondsBetweenSpit={1}", LabelsPerWipe.Value, SecondsBetweenSpit.Value));
      // On failure the edited value stays in the box; on success the printer's value becomes the
      // new standard value, so the box is no longer dirty.
      if (!LX500.SetPenIdleMaintenanceTimer(SecondsBetweenSpit.Value))
      {
        _trace.LogError("Failed to save maintenance values!");
        MessageBox.Show("Failed to save settings to the printer", "Error");
      }
      else
        SecondsBetweenSpit.SetStandardValue(LX500.SecondsBetweenSpits);
    }

    /// <summary>
    /// Skip over a given number of labels when cleaning the print cartridge
    /// </summary>
    private void SetAdvanced_Click(object sender, RoutedEventArgs e)
    {
      FormMessageBox fbm = new FormMessageBox(_myString.Get("LeftEdgeScanMessage"),
                                              _myString.Get("NOTE"),
                                              _myString.Get("OK"), MessageBoxResult.OK,
                                              _myString.Get("Cancel"), MessageBoxResult.Cancel);
      // The scan interval is sent only after the user confirms the warning, and it is logged after
      // the call.
      if (fbm.ShowDialog(Application.Current.MainWindow as MainWindow) == MessageBoxResult.OK)
      {
        LX500.LeftEdgeScanEveryXLabels(ScanEveryXLabels.Value);
        _trace.LogMsg(string.Format("Advanced - Setting to skip over {0} labels between edge scans", ScanEveryXLabels.Value));
      }
    }

    private void CheckBoxLaunchMinimizedDuringPrint_Click(object sender, RoutedEventArgs e)
    {
      _appSettings.LaunchMinimizedDuringPrint = CheckBoxLaunchMinimizedDuringPrint.IsChecked == true;
      _appSettings.Save();
    }

    private void SetUsb_Click(object sender, RoutedEventArgs e)
    {
      // USB serial numbers must be unique among printers. OK returns without changing anything,
      // and Auto-Generate replaces the value before sending.
      if (LX500.SerialNumberInUse(UsbSerialNumber.Value))
      {
        // Let the user chose a different number
        FormMessageBox fbm = new FormMessageBox("USB Serial number in use. Serial numbers must be unique.",
                                                "Usb Serial number in use",
                                                "OK", MessageBoxResult.OK,
                                                "Auto-Generate", MessageBoxResult.Yes);
        if (fbm.ShowDialog(Application.Current.MainWindow as MainWindow) == MessageBoxResult.Yes)
          UsbSerialNumber.Value = LX500.GenerateNewSerialNumber();
        else
          return;
      }

      LX500.SetUsbSerialNumber(UsbSerialNumber.Value);
    }

    private void SetLabelsPerWipe_Click(object sender, RoutedEventArgs e)
    {
      // Same pattern as the spit timer: show an error and keep the edit, or take the printer's
      // value back as the standard value.
      if (!LX500.SetLabelsPerWipe(LabelsPerWipe.Value))
      {
        _trace.LogError("Failed to save maintenance values!");
        MessageBox.Show("Failed to save settings to the printer", "Error");
      }
      else
        LabelsPerWipe.SetStandardValue(LX500.LabelsBetweenWipes);
    }
    #endregion
  }
}

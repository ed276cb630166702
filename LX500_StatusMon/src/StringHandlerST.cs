using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElreVel.Logging;

namespace LX500_StatusMon
{
  /// <summary>
  /// This is a process-wide singleton created eagerly by the static field. ResManager must be
  /// assigned before Get returns any real text.
  /// </summary>
  public class StringHandlerST
  {
    private ResourceManager _resManager;
    private readonly TracerST _trace;
    private static readonly StringHandlerST MyInstance = new StringHandlerST();

    #region Initialization
    private StringHandlerST()
    {
      _trace = TracerST.Instance;
    }

    public ResourceManager ResManager
    {
      set { _resManager = value; }
    }

    public static StringHandlerST Instance
    {
      get { return MyInstance; }
    }
    #endregion

    /// <summary>
    /// Get a localized string from the resource
    /// </summary>
    /// <param name="sID">ID of the string desired</param>
    /// <returns>string in the correct language</returns>
    public string Get(string sID)
    {
      string sText;
      try
      {
        // GetString returns null for a missing key. A null manager throws instead, and that case
        // is caught below. Either way the result is "Unknown" and an error is logged, so callers
        // never receive null.
        sText = _resManager.GetString(sID);
        if (sText == null)
        {
          _trace.LogError("No String: " + sID);
          sText = "Unknown";
        }
      }
      catch (Exception)
      {
        _trace.LogError("No String: " + sID);
        sText = "Unknown";
      }

      return sText;
    }

    /// <summary>
    /// Update hyperlink on the Saved report display for localization
    /// </summary>
    /// <param name="textBlock">The contaier of the hyperlink</param>
    /// <param name="resourceName">The name to fill the hyperlink in translation</param>
    public void UpdateHyperlinkText(TextBlock textBlock, string resourceName)
    {
      // Only the first inline is replaced, and only when it is a Hyperlink. Any other content is
      // left as it is.
      if (textBlock.Inlines.FirstInline is Hyperlink)
      {
        Hyperlink hyperlink = textBlock.Inlines.FirstInline as Hyperlink;
        hyperlink.Inlines.Clear();
        hyperlink.Inlines.Add(new Run(Get(resourceName)));
      }
    }

    /// <summary>
    /// Update simple text block for localization
    /// </summary>
    /// <param name="control">The Content control, could be button or other control like a text box</param>
    /// <param name="resourceName">The name to fill the text in translation</param>
    public void UpdateText(ContentControl control, string resourceName)
    {
      // Each call replaces the control's whole Content with a new TextBlock.
      TextBlock text = new TextBlock(new Run(Get(resourceName)));
      control.Content = text;
    }

  }
}

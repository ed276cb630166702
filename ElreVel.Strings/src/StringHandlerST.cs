/*
 * A single shared instance resolves identifiers through a ResourceManager, which callers supply
 * via the write-only ResManager property before calling Get.
 */
using System;
using System.Resources;

namespace ElreVel.Strings
{
  public class StringHandlerST : IHandleStrings
  {
    private static readonly StringHandlerST MyInstance = new StringHandlerST();

    private StringHandlerST() {}

    private ResourceManager _resManager;
    public ResourceManager ResManager { set { _resManager = value; } }

    public static StringHandlerST Instance
    {
      get { return MyInstance; }
    }
  
    public string Get(string sID)
    {
      String sOut = null;

      try
      {
        sOut = _resManager.GetString(sID);
      }
      catch (Exception)
      {
        sOut = null;
      }

      // A missing resource and any exception during lookup, including an unset ResManager, both
      // surface here as ArgumentException.
      if (sOut == null) throw new ArgumentException(
        string.Format("The key {0} does not exist", sID));

      return sOut;
    }
  }
}

/*
 * Lazily creates the ResourceManager for the Strings resources of this assembly on the first read,
 * then returns that same instance on every later read.
 */
using System.Resources;

namespace LX500_StatusMon.Properties
{
    /// <summary>
    /// The program's string resources (Resources/Strings.resx).
    /// </summary>
    public static class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("LX500_StatusMon.Resources.Strings", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }
    }
}

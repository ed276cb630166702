using ElreVel.PrinterLibrary;

namespace LX500_StatusMon
{
    public static class ErrorHelper
    {
        /// <summary>
        /// The error's title and description from the string resources (ErrorTitle_ and ErrorDesc_
        /// followed by the error's name).
        /// </summary>
        public static void GetDetails(LX500Error error, ref string title, ref string description)
        {
            title = StringHandlerST.Instance.Get("ErrorTitle_" + error);
            description = StringHandlerST.Instance.Get("ErrorDesc_" + error);
        }
    }
}

/*
 * Calls two test exports of the library loaded as winspool.drv. Set raises ArgumentException when
 * the control call returns 0, and Get copies the value for a key into a 512-character buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LX500_StatusMon.Tests
{
    /// <summary>
    /// Sets and reads the conditions of the spooler and printer stand-in (stubs/winspool.c).
    /// </summary>
    internal static class Stub
    {
        /// <summary>
        /// With CharSet.Unicode, both strings are passed as UTF-16.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode)]
        private static extern int StubControl(string key, string value);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode)]
        private static extern int StubQuery(string key, StringBuilder buffer, int length);

        public static void Set(string key, string value)
        {
            if (StubControl(key, value) == 0)
                throw new ArgumentException("Stand-in refused " + key + "=" + value);
        }

        public static string Get(string key)
        {
            // The capacity is passed as the length, so the library knows how much room the buffer
            // has.
            var buffer = new StringBuilder(512);
            StubQuery(key, buffer, buffer.Capacity);
            return buffer.ToString();
        }
    }
}

/*
 * Starts the program at log-in by keeping, under the current user's Run key, a value named after
 * the application that holds the quoted executable path.
 */
using System;
using Microsoft.Win32;

namespace fennerix
{
    /// <summary>
    /// Starting this program at log-in, through the current user's Run key.
    /// </summary>
    static class Startup
    {
        private const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool IsRegistered()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RUN_KEY))
            {
                // A missing key counts as not registered.
                return key?.GetValue(Constants.APPLICATION_NAME) != null;
            }
        }

        public static void Register()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                // Quoted so a path containing spaces is read as one command.
                key.SetValue(Constants.APPLICATION_NAME, "\"" + System.Windows.Forms.Application.ExecutablePath + "\"");
            }
        }

        public static void Unregister()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RUN_KEY, true))
            {
                // A missing key is skipped, and false makes a missing value not an error.
                key?.DeleteValue(Constants.APPLICATION_NAME, false);
            }
        }
    }
}

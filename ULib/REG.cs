/*
 * The product's fixed names and edition, and the licence key the user entered, kept in the
 * current user's registry under Software\<AppName>.
 */
using Microsoft.Win32;

namespace ULib
{
    public static class REG
    {
        public static class Settings
        {
            // Name of the data folder under Documents.
            public const string AppName = "InstagramAuto";
            // Main program the updater starts and stops.
            public const string MainAppName = "InstagramAuto";
            // Name of the updater's mutex.
            public const string UpdateAppName = "InstagramAutoUpdate";
            // Product edition asked of the portal.
            public const int Edition = 1;
        }

        private const string LicenseKeyName = "LicenseKey";

        public static string LicenseKey
        {
            get
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\" + Settings.AppName))
                {
                    return key?.GetValue(LicenseKeyName) as string ?? "";
                }
            }
            set
            {
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\" + Settings.AppName))
                {
                    key.SetValue(LicenseKeyName, value ?? "");
                }
            }
        }
    }
}

using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace fennerix {
    /// <summary>
    /// Where the application keeps its files, and the language and font it shows. Every directory
    /// lies under the user's application data and is created when asked for.
    /// </summary>
    internal static class SystemInfos {
        private static Language m_language = fennerix.Language.System;

        /// <summary>
        /// Opens a URL or file with the desktop's handler. Off Windows, Mono's shell execute does
        /// not reach xdg-open, so it is started directly there.
        /// </summary>
        public static void Open(string target) {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                System.Diagnostics.Process.Start(target);
            } else {
                System.Diagnostics.Process.Start("xdg-open", "\"" + target + "\"");
            }
        }

        public static void Initialize() {
            Directory.CreateDirectory(ApplicationDataDirectory());
        }

        public static string ApplicationDataDirectory() {
            return Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.APPLICATION_NAME)).FullName;
        }

        /// <summary>
        /// The history directory, or its named sub directory; null names the history directory itself.
        /// </summary>
        public static string HistoryFileDirectory(string subDirectory) {
            var path = System.IO.Path.Combine(ApplicationDataDirectory(), "history");
            if (subDirectory != null) {
                path = System.IO.Path.Combine(path, subDirectory);
            }
            return Directory.CreateDirectory(path).FullName;
        }

        public static string LicenseFileDirectory() {
            return Directory.CreateDirectory(System.IO.Path.Combine(ApplicationDataDirectory(), "license")).FullName;
        }

        public static string LogFilePath() {
            return System.IO.Path.Combine(ApplicationDataDirectory(), Constants.APPLICATION_NAME + ".log");
        }

        public static string TemporaryDirectory() {
            return System.IO.Path.GetTempPath();
        }

        public static string DesktopDirectory() {
            // Off Windows the desktop folder may not exist yet.
            return Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName;
        }

        /// <summary>
        /// The language shown: En or Ja, never System. System follows the user's UI culture,
        /// Japanese for "ja" and English for anything else.
        /// </summary>
        public static Language Language() {
            if (m_language == fennerix.Language.System) {
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? fennerix.Language.Ja : fennerix.Language.En;
            }
            return m_language;
        }

        public static void SetLanguage(Language language) {
            m_language = language;
        }

        /// <summary>
        /// Text is drawn antialiased when the system's font smoothing is on (see DrawContext).
        /// </summary>
        public static bool IsAntialiasFont { get { return true; } }

        public static Font DefaultFont { get { return System.Windows.Forms.Control.DefaultFont; } }
    }
}

/*
 * Reads the executing assembly's version on every access, and formats it as "Major.Minor" for
 * Version and as the revision number alone for Build.
 */
using System;
using System.Reflection;

namespace fennerix
{
    class AssemblyVersion
    {
        // バージョン
        public static string Version
        {
            get
            {
                var version = fullVersion();
                // For example, assembly version 2.5.0.1234 gives "2.5" here, and "1234" from
                // Build.
                return $"{version.Major}.{version.Minor}";
            }
        }

        /// ビルド番号
        public static string Build
        {
            get
            {
                return $"{fullVersion().Revision}";
            }
        }

        private static Version fullVersion()
        {
            var name = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            return name.Version;
        }
    }
}

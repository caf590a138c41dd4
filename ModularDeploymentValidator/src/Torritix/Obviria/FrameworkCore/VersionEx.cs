/*
 * Parses version text and also accepts a bare integer as a major version.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    public static class VersionEx
    {
        public static Version Parse(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentException();
            }

            // Example: "5" becomes 5.0, and "x" throws ArgumentException. "-1" parses, but new
            // Version then throws ArgumentOutOfRangeException. Any text with a dot goes to
            // Version.Parse.
            if (!version.Contains("."))
            {
                var major = 0;

                if (int.TryParse(version, out major))
                {
                    return new Version(major, 0);
                }

                throw new ArgumentException();
            }

            return Version.Parse(version);
        }
    }
}

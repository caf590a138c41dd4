/*
 * Parses a version string like Version.Parse but also accepts a bare integer, so "3" becomes 3.0.
 * Null, empty or non-numeric input without a period throws ArgumentException.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    public static class VersionEx
    {
        #region Methods

        public static Version Parse(String version)
        {
            if (String.IsNullOrEmpty(version))
            {
                throw new ArgumentException();
            }

            if (!version.Contains("."))
            {
                var major = 0;
                if (Int32.TryParse(version, out major))
                {
                    // A negative number such as "-1" parses, but then the Version constructor
                    // throws ArgumentOutOfRangeException.
                    return new Version(major, 0);
                }

                throw new ArgumentException();
            }

            return Version.Parse(version);
        }

        #endregion
    }
}

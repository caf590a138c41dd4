/*
 * Reads and writes one registry value that controls location access, treating the string "Allow"
 * as enabled and writing "Deny" to disable. GetCurrentState reports whether the read succeeded and
 * sets Enabled separately, so a false return means the read threw, not that access is off. Enable
 * and Disable return false only when the registry write throws.
 */
using System;

using Microsoft.Win32;

using static Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power.Power;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power
{
    public class Location
    {
        static string _Allow = @"Allow";

        /// <summary>
        /// Registry.GetValue returns the "NOT FOUND" default when the key exists but the value name
        /// does not; when the key itself is absent it returns null.
        /// </summary>
        readonly Func<object> _GetRegistry = () => { return Registry.GetValue(WindowsDefns.LocationKey, WindowsDefns.LocationName, @"NOT FOUND"); };
        readonly Action<string> _SetRegistry = name => { Registry.SetValue(WindowsDefns.LocationKey, WindowsDefns.LocationName, name); };

        public bool GetCurrentState(out bool Enabled)
        {
            Enabled = false;

            try
            {
                object key = _GetRegistry();

                // A null result from a missing key makes this Equals call throw, so the method
                // returns false rather than reporting disabled.
                if (key.Equals(@"NOT FOUND"))
                {
                    Enabled = false;
                }
                else if (key.Equals(_Allow))
                {
                    Enabled = true;
                }

                // Any value other than "Allow", such as "Deny" or the not-found marker, leaves
                // Enabled false and still counts as a successful read.
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Disable()
        {
            try
            {
                _SetRegistry(@"Deny");
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool Enable()
        {
            try
            {
                _SetRegistry(_Allow);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}

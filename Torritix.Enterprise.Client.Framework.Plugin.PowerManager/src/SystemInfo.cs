/*
 * Decides once, on first use of the type, whether the machine's enclosure can hold a battery. It
 * queries WMI Win32_SystemEnclosure and walks each instance's ChassisTypes array. The first
 * portable-style chassis code sets the flag and ends the search; if none is found, the names
 * collected along the way are logged as a warning. Any WMI failure is logged and leaves the flag
 * false.
 */
using System;
using System.Collections.Generic;
using System.Management;

using Torritix.Obviria.Logger;
using ModularDeploymentValidator.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager
{
    public class SystemInfo
    {
        static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemInfo));

        /// <summary>
        /// The default of false stands unless the static constructor finds a matching chassis code;
        /// a readonly static may still be assigned there.
        /// </summary>
        static readonly bool _CanContainBattery = false;

        static SystemInfo()
        {
            try
            {
                List<string> unsupportedChassisTypes = new List<string>();

                using (var searcher = new ManagementClass("Win32_SystemEnclosure"))
                {
                    using (var instances = searcher.GetInstances())
                    {
                        foreach (var mObj in instances)
                        {
                            // A missing ChassisTypes property yields null, making the loop throw,
                            // which the catch below logs.
                            foreach (ushort chassisType in (ushort[])mObj["ChassisTypes"])
                            {
                                var chassis = (ChassisTypes)chassisType;
                                // Enum.GetName returns null for codes not defined in ChassisTypes,
                                // and such entries appear empty in the warning text.
                                var chassisName = Enum.GetName(typeof(ChassisTypes), chassis);

                                switch (chassis)
                                {
                                    // "Other" is counted as battery-capable along with the
                                    // portable chassis kinds.
                                    case ChassisTypes.Other:
                                    case ChassisTypes.Portable:
                                    case ChassisTypes.Laptop:
                                    case ChassisTypes.Notebook:
                                    case ChassisTypes.Handheld:
                                    case ChassisTypes.SubNotebook:
                                    case ChassisTypes.Tablet:
                                    case ChassisTypes.Convertible:
                                    case ChassisTypes.Detachable:
                                        _Logger.Info($"Current chassis type is {chassisName}");
                                        _CanContainBattery = true;

                                        // Returning here exits the whole static constructor,
                                        // skipping any remaining codes and instances and the
                                        // warning below.
                                        return;

                                    default:
                                        unsupportedChassisTypes.Add(chassisName);

                                        break;
                                }
                            }
                        }
                    }
                }

                // Reached only when no battery-capable code was seen; with no enclosure instances
                // the listed names are empty.
                _Logger.Warn($"Unsupported chassis type(s) {string.Join(", ", unsupportedChassisTypes.ToArray())}");
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to get current chassis type", e);
            }
        }

        #region Public APIs

        /// <summary>
        /// Returns the value fixed during type initialization; it never queries WMI again.
        /// </summary>
        public static bool CanContainBattery() => _CanContainBattery;

        #endregion Public APIs
    }
}

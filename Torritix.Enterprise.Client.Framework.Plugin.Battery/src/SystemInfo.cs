using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using Torritix.Obviria.Logger;
using ModularDeploymentValidator.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Class for system information
    /// </summary>
    /// ------------------------------------------------------------------------
    [ExcludeFromCodeCoverage]
    public class SystemInfo: ISystemInfo
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemInfo));
        #region Members

        /// ------------------------------------------------------------------------
        /// <summary>
        /// If the chassis type supports a battery
        /// </summary>
        private readonly bool _CanContainBattery;

        #endregion


        #region Construction

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the SystemInfo class
        /// </summary>
        /// ------------------------------------------------------------------------
        public SystemInfo()
        {
            // Any WMI failure, including a missing ChassisTypes array, is caught below and leaves
            // _CanContainBattery false, so battery code stays off.
            try
            {
                List<string> chassisTypes = new List<string>();
                using (ManagementClass enclosure = new ManagementClass("Win32_SystemEnclosure"))
                {
                    using (ManagementObjectCollection instances = enclosure.GetInstances())
                    {
                        // All enclosures are scanned, and the first battery-capable type in any of
                        // them ends the constructor.
                        foreach (ManagementBaseObject pc in instances)
                        {
                            // different combinations of more than one chassis type can exist; 
                            // e.g. for a surface book, chassis types would be "TypeConvertible", "TypeDetachable"
                            Array array = ((Array)pc["ChassisTypes"]);
                            // Each element is unboxed as ushort, matching the uint16 array that
                            // WMI returns. A null array throws here and is caught below.
                            foreach (ushort type in array)
                            {
                                ChassisTypes chassisType = (ChassisTypes)type;
                                // Enum.GetName returns null for a value not defined in
                                // ChassisTypes, and String.Join later renders that as an empty
                                // entry.
                                string typeAsString = Enum.GetName(typeof(ChassisTypes), chassisType);
                                switch (chassisType)
                                {
                                    // Other is counted as battery-capable along with the portable
                                    // types.
                                    case ChassisTypes.Other:
                                    case ChassisTypes.Portable:
                                    case ChassisTypes.Laptop:
                                    case ChassisTypes.Notebook:
                                    case ChassisTypes.Handheld:
                                    case ChassisTypes.SubNotebook:
                                    case ChassisTypes.Tablet:
                                    case ChassisTypes.Convertible:
                                    case ChassisTypes.Detachable:
                                        _Logger.Info("Current chassis type is " + typeAsString);
                                        _CanContainBattery = true;
                                        // Returns from the constructor, skipping the
                                        // unsupported-type warning below.
                                        return;
                                    default:
                                        chassisTypes.Add(typeAsString);
                                        break;
                                }
                            }
                        }
                    }
                }
                // Reached only when no enclosure reported a battery-capable type. Names may repeat
                // across enclosures.
                _Logger.Warn("Unsupported chassis type(s) " + String.Join(", ", chassisTypes.ToArray()));
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to get current chassis type", e);
            }

            // default will never enter battery code ( battery code should only run in laptops ) 
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// returns if the current system contains a battery.
        /// </summary>
        /// <returns>if this specific chassis type can or cannot have a battery</returns>
        /// ------------------------------------------------------------------------
        public bool CanContainBattery()
        {
            return _CanContainBattery;
        }

        #endregion
    }
}

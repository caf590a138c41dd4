/*
 * Reports facts about the machine. The static constructor reads the chassis types from the WMI
 * class Win32_SystemEnclosure once and decides whether the machine can contain a battery.
 * CanContainBattery returns that cached answer. IsWindows11 checks the version reported by
 * RtlGetVersion.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Torritix.Obviria.Logger;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using ModularDeploymentValidator.Configuration;

namespace LorveVan
{
    public static class SystemInfo
    {
        private static readonly ILog _Logger;
        /// <summary>
        /// Stays false when detection throws or when none of the reported chassis types is in the
        /// switch list.
        /// </summary>
        private static bool _CanContainBattery;

        [ExcludeFromCodeCoverage]
        static SystemInfo()
        {
            _Logger = LogManager.GetLogger(typeof(SystemInfo));
            _CanContainBattery = false;
            Initialize();
        }

        private static void Initialize()
        {
            try
            {
                var chassisTypes = new List<String>() { };
                var chassisTypesShort = GetChassisTypes();
                // A null array from GetChassisTypes throws here and is caught below, leaving the
                // answer false.
                foreach (ushort value in chassisTypesShort)
                {
                    var enclosureType = (ChassisTypes)value;
                    var enclosureTypeName = Enum.GetName(typeof(ChassisTypes), enclosureType);
                    // The first listed type decides at once and returns; unlisted types are
                    // collected only for the warning. For example, an unlisted value followed by
                    // Laptop returns true at Laptop with no warning.
                    switch (enclosureType)
                    {
                        case ChassisTypes.Other:
                        case ChassisTypes.Portable:
                        case ChassisTypes.Laptop:
                        case ChassisTypes.Notebook:
                        case ChassisTypes.Handheld:
                        case ChassisTypes.SubNotebook:
                        case ChassisTypes.Tablet:
                        case ChassisTypes.Convertible:
                        case ChassisTypes.Detachable:
                            _Logger.Info($"Current chassis type is {enclosureTypeName}");
                            _CanContainBattery = true;
                            return;
                    }
                    chassisTypes.Add(enclosureTypeName);
                }
                _Logger.Warn($"Unsupported chassis type(s) {string.Join(", ", chassisTypes)}");
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to get current chassis type", ex);
            }
        }

        [ExcludeFromCodeCoverage]
        private static ushort[] GetChassisTypes()
        {
            using (var searcher = new ManagementClass("Win32_SystemEnclosure"))
            {
                using (var collection = searcher.GetInstances())
                {
                    foreach (var enclosure in collection)
                    {
                        // Only the first enclosure instance is read, and its ChassisTypes property
                        // is cast to a ushort array.
                        return (UInt16[])enclosure["ChassisTypes"];
                    }
                }
            }
            return null;
        }

        public static bool CanContainBattery()
        {
            return _CanContainBattery;
        }

        [ExcludeFromCodeCoverage]
        public static bool IsWindows11()
        {
            // RtlGetVersion reports the real version regardless of application manifest
            // compatibility. Windows 11 still reports 10.0, so the build threshold of 22000 is
            // what separates it from Windows 10.
            var result = NativeMethods.RtlGetVersion(out var info);
            return result == 0 &&
                info.Major == 10 &&
                info.Minor == 0 &&
                info.Build >= 22000;
        }
    }
}

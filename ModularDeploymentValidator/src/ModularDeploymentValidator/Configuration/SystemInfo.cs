/*
 * Probes the machine once, in the static constructor, and caches the results in read-only static
 * properties: whether the chassis type suggests a battery, the processor family taken from the
 * registry identifier string, and flags for thermal table, touchpad and video support. Initialize
 * sets the properties one after another inside a single try block. An exception therefore keeps
 * the properties already set and leaves every later one at its default, false or the zero enum
 * value. Other code only reads the properties, and nothing recomputes them after the first access
 * to the class.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using ModularDeploymentValidator.SMBios;
using System;
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore.Storage;
using System.Management;

namespace ModularDeploymentValidator.Configuration
{
    /// <summary>
    /// SystemInfo. Simple cache singleton. 
    /// If something needs to get info from SMBios or BIOS attribute a lot, it can be cached in this class.
    /// </summary>
    public static class SystemInfo
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemInfo));
        /// <summary>
        /// Chassis types for which CanContainBattery is reported as true; Other is in the set, so
        /// an enclosure reporting that type also counts.
        /// </summary>
        private static readonly HashSet<ChassisTypes> _BatteryChassisTypes = new HashSet<ChassisTypes>(new ChassisTypes[]{
                ChassisTypes.Other,
                ChassisTypes.Portable,
                ChassisTypes.Laptop,
                ChassisTypes.Notebook,
                ChassisTypes.Handheld,
                ChassisTypes.SubNotebook,
                ChassisTypes.Tablet,
                ChassisTypes.Convertible,
                ChassisTypes.Detachable});
        private const string _RegistryProcessorIdentifierPath = @"HKLM\SYSTEM\CurrentControlSet\Control\Session Manager\Environment\PROCESSOR_IDENTIFIER";

        private const string BIOSATTRIBUTE_COLLABORATION_TOUCHPAD = "CollaborationTouchpad";
        private const string BIOSATTRIBUTE_ENABLED = "Enabled";

        private const string _CTPAgentDllPath = "CollaborationTouchpadPlugin.CTPAgent.dll";

        static SystemInfo()
        {
            // Runs once, before the first access to any member, so every property getter sees
            // values that were already probed.
            Initialize();
        }

        public static bool CanContainBattery { get; private set; }

        public static ProcessorIdentifierType ProcessorIdentifierType { get; private set; }

        public static bool SupportUserSelectableThermalTable { get; private set; }

        public static bool SupportCollaborationTouchPad { get; private set; }

        public static bool SupportVideo { get; private set; }

        private static bool IsBatteryChassisTypes()
        {
            try
            {
                // Queries WMI for every system enclosure and returns true at the first chassis
                // type found in the battery set; any exception during the query or the array cast
                // is logged and yields false.
                using (var systemEnclosureClass = new ManagementClass("Win32_SystemEnclosure"))
                using (var systemEnclosures = systemEnclosureClass.GetInstances())
                    foreach (ManagementBaseObject systemEnclosureObject in systemEnclosures)
                    foreach (ushort chassisType in (ushort[])systemEnclosureObject["ChassisTypes"])
                    {
                        var chassisTypeValue = (ChassisTypes)chassisType;
                        var chassisTypeName = Enum.GetName(typeof(ChassisTypes), chassisTypeValue);

                        if (_BatteryChassisTypes.Contains(chassisTypeValue)) return true;
                    }
            }
            catch (Exception e)
            {
                _Logger.Error("SystemInfo: Failed to find battery chassis type.", e);
            }

            return false;
        }

        private static string GetBiosAttribute(string attributeName)
        {
            string attributeValue;
            // Any status other than Success gives null, so callers treat an unsupported attribute
            // the same as an absent one.
            var status = BiosIntfAgent.GetAttribute(attributeName, out attributeValue);
            if (status != BiosIntfStatus.Success)
            {
                _Logger.Debug($"Not Support GetBiosAttribute for {attributeName}. Status: {Enum.GetName(typeof(BiosIntfStatus), status)}.");
                return null;
            }

            return attributeValue;
        }

        private static void Initialize()
        {
            try
            {
                CanContainBattery = IsBatteryChassisTypes();
                _Logger.Info(string.Format("CanContainBattery is {0}", CanContainBattery));

                var processorIdentifier = (string)Registry.GetValue(_RegistryProcessorIdentifierPath, "");
                // Maps the identifier to the enum by number, checking AMD64 first: AMD64 gives 2,
                // Intel64 gives 1 and anything else gives 0, so an identifier containing "Intel64
                // Family 6" becomes 1.
                ProcessorIdentifierType =
                    (ProcessorIdentifierType)(processorIdentifier.Contains("AMD64") ? 2 :
                        processorIdentifier.Contains("Intel64") ? 1 : 0);
                _Logger.Info("processorIdentifier: " + processorIdentifier);

                // SupportUserSelectableThermalTable
                var smbios = new DACallInterface();
                // Support is inferred only from the thermal table result being non-null.
                SupportUserSelectableThermalTable = smbios.GetUserSelectableThermalTable() != null;
                _Logger.Info(string.Format("{0}: SupportUserSelectableThermalTable: {1}", nameof(SystemInfo), SupportUserSelectableThermalTable));

                // SupportCollaborationTouchPad
                var ctpBiosAttribute = GetBiosAttribute(BIOSATTRIBUTE_COLLABORATION_TOUCHPAD);
                // A null attribute from a failed lookup compares unequal, so the flag is true only
                // for the value Enabled, in any letter case.
                SupportCollaborationTouchPad = string.Equals(
                    ctpBiosAttribute, 
                    BIOSATTRIBUTE_ENABLED, 
                    StringComparison.OrdinalIgnoreCase);
                _Logger.Info($"{nameof(SystemInfo)}: SupportCollaborationTouchPad: {SupportCollaborationTouchPad} -> ctpBiosAttribute {ctpBiosAttribute}");

                // Video enabled
                SupportVideo = DolbyVisionNative.IsLicenseDevice() || DolbyVisionNative.IsPlatformSupported();
            }
            catch (Exception e)
            {
                _Logger.Error("SystemInfo: Failed to initialize.", e);
            }
        }
    }
}

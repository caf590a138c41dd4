/*
 * Turns dtp protobuf messages into proxy objects by reflection. A fixed table pairs each proxy
 * type with its dtp or analytics message type. ConvertFromDtp finds the table entry for the
 * message's runtime type and passes it to ConvertValue. ConvertValue fills the proxy type's public
 * fields from the message properties with the same names, recursing into nested messages and
 * lists. FindDataTypeMappingInfo searches the same table by type name in either direction and
 * throws when nothing matches. The table and the rename map are only read after initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalveZa.DthProxy.Interfaces.DtpProxy;
using Google.Protobuf.Collections;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Google.Protobuf;
using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;
using DtpProxyNamespace = RalveZa.DthProxy.Interfaces.DtpProxy;
using DtpNamespace = Torritix.TechHub.Datatypes;
using AnalyticsDatatypeNamespace = Torritix.TechHub.AnalyticsDatatypes;


namespace RalveZa.DthProxy.Plugin.DtpProxy
{
    using Torritix.Client.Framework.Common;
    /// <summary>
    /// Pairs one proxy type with its dtp counterpart; the list in DataConverter holds one such pair
    /// per supported message.
    /// </summary>
    internal class DataTypeMappingInfo
    {
        public Type ProxyType;

        public Type DtpType;

        public DataTypeMappingInfo(Type proxy, Type dtp)
        {
            this.ProxyType = proxy;
            this.DtpType = dtp;
        }
    }

    internal class DataConverter
    {
        // datatype mappings from dtp to proxy
        private readonly List<DataTypeMappingInfo> _datatypeMappings = new()
        {
            new DataTypeMappingInfo(typeof(CpuDynamicData), typeof(DtpNamespace.CpuDynamicData)),
            new DataTypeMappingInfo(typeof(ThermalInfo), typeof(DtpNamespace.ThermalInfo)),
            new DataTypeMappingInfo(typeof(MemoryDynamicInfo), typeof(DtpNamespace.MemoryDynamicInfo)),
            new DataTypeMappingInfo(typeof(PhysicalDiskDynamicInfo), typeof(DtpNamespace.PhysicalDiskDynamicInfo)),
            new DataTypeMappingInfo(typeof(SmartDynamicInfo), typeof(DtpNamespace.SmartDynamicInfo)),
            new DataTypeMappingInfo(typeof(SmartNvmeInfo), typeof(DtpNamespace.SmartNvmeInfo)),
            new DataTypeMappingInfo(typeof(NvidiaGraphicDynamicInfo), typeof(DtpNamespace.NvidiaGraphicDynamicInfo)),
            new DataTypeMappingInfo(typeof(AmdGraphicDynamicInfo), typeof(DtpNamespace.AmdGraphicDynamicInfo)),
            new DataTypeMappingInfo(typeof(BatterySessionAnalysis), typeof(AnalyticsDatatypeNamespace.BatterySessionAnalysis)),
            new DataTypeMappingInfo(typeof(DtpProxyNamespace.CpuAnalysis), typeof(AnalyticsDatatypeNamespace.CpuAnalysis)),
            new DataTypeMappingInfo(typeof(OsSystemPerfAnalysis), typeof(AnalyticsDatatypeNamespace.OsSystemPerfAnalysis)),
            new DataTypeMappingInfo(typeof(MemoryAnalysis), typeof(AnalyticsDatatypeNamespace.MemoryAnalysis)),
            new DataTypeMappingInfo(typeof(PhysicalDiskAnalysis), typeof(AnalyticsDatatypeNamespace.PhysicalDiskAnalysis)),
            new DataTypeMappingInfo(typeof(SystemInformation), typeof(DtpNamespace.SystemInformation)),
            new DataTypeMappingInfo(typeof(OperatingSystemInfo), typeof(DtpNamespace.OperatingSystemInfo)),
            new DataTypeMappingInfo(typeof(MemoryStaticInfo), typeof(DtpNamespace.MemoryStaticInfo)),
            new DataTypeMappingInfo(typeof(PhysicalDiskStaticInfo), typeof(DtpNamespace.PhysicalDiskStaticInfo)),
            new DataTypeMappingInfo(typeof(BatteryStaticData), typeof(DtpNamespace.BatteryStaticData)),
            new DataTypeMappingInfo(typeof(CpuThermalData), typeof(DtpNamespace.CpuThermalData)),
            new DataTypeMappingInfo(typeof(ProcessInformation), typeof(DtpNamespace.ProcessInformation)),
            new DataTypeMappingInfo(typeof(ProcessInformationSet), typeof(DtpNamespace.ProcessInformationSet)),
            new DataTypeMappingInfo(typeof(PowerSource), typeof(DtpNamespace.PowerSource)),
            new DataTypeMappingInfo(typeof(ServiceStatus), typeof(DtpNamespace.ServiceStatus)),
            new DataTypeMappingInfo(typeof(OSSystemPerf), typeof(DtpNamespace.OSSystemPerf)),
        };

        /// <summary>
        /// Used only to warn when ConvertFromDtp meets a message type missing from the table.
        /// </summary>
        private readonly ILog Log;

        public DataConverter(ILog log)
        {
            this.Log = log;
        }

        /// <summary>
        /// Matches on the Type.ToString() form of the name, such as "Namespace.CpuDynamicData", not
        /// on the Type itself, so the caller must pass that exact form; the first matching pair in
        /// table order wins.
        /// </summary>
        public DataTypeMappingInfo FindDataTypeMappingInfo(string sourceType, bool isSourceProxy = true)
        {
            var info = _datatypeMappings.FirstOrDefault(info =>
                isSourceProxy ? info.ProxyType.ToString() == sourceType : info.DtpType.ToString() == sourceType);
            if (info == null)
            {
                // Names the side that could not be found: a proxy source lacks its dtp type, and
                // the other way round.
                var readable = isSourceProxy ? "dtp" : "proxy";
                throw new Exception($"Error finding corresponding {readable} datatype for {sourceType}");
            }

            return info;
        }

        // proxy field names that the dtp message carries under another name
        private static readonly Dictionary<string, string> _dtpFieldNames = new()
        {
            { nameof(ProcessInformationSet.ProcessInfoList), nameof(DtpNamespace.ProcessInformationSet.ProcessInfoSet) },
        };

        /// <summary>
        /// Builds the proxy object for a dtp message through the table above, field by field by name: wrapper values
        /// give nullable fields, enums go by number, timestamps give DateTimeOffset, repeated fields give lists.
        /// A message type missing from the table is logged and gives null.
        /// </summary>
        public object ConvertFromDtp(IMessage dtpData)
        {
            // A null message gives a null type here, so no pair matches and the method logs and
            // returns null instead of throwing.
            var info = _datatypeMappings.FirstOrDefault(info => info.DtpType == dtpData?.GetType());
            if (info == null)
            {
                Log.Warning($"No proxy datatype for {dtpData?.GetType()}");
                return null;
            }

            return ConvertValue(dtpData, info.ProxyType);
        }

        private static object ConvertValue(object value, Type proxyType)
        {
            // Unwraps Nullable<T> so enum and ChangeType conversions target T; a wrapper value 5
            // bound for an int? field becomes ChangeType(5, int).
            var type = Nullable.GetUnderlyingType(proxyType) ?? proxyType;
            switch (value)
            {
                // Unset wrapper and message properties arrive as null and leave the proxy field
                // null.
                case null:
                    return null;
                // Must come before the IMessage case, because Timestamp is itself a message and
                // would otherwise be copied field by field.
                case Timestamp timestamp:
                    return timestamp.ToDateTimeOffset();
                // Placed ahead of the list case because ByteString is enumerable.
                case ByteString bytes:
                    return bytes.ToByteArray();
                case IMessage message:
                    // proxy classes may have no parameterless constructor (SmartAttributeDetail)
                    var proxy = RuntimeHelpers.GetUninitializedObject(type);
                    // Only public instance fields are filled; properties on the proxy type are
                    // never set.
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        // Looks up the renamed property when the field appears in _dtpFieldNames,
                        // so ProcessInfoList reads ProcessInfoSet. A field with no matching
                        // property keeps the zero or null left by GetUninitializedObject.
                        var property = message.GetType().GetProperty(_dtpFieldNames.GetValueOrDefault(field.Name, field.Name));
                        if (property != null)
                        {
                            // Recurses with the field's declared type, so nested messages, lists
                            // and enums convert to the proxy's own types.
                            field.SetValue(proxy, ConvertValue(property.GetValue(message), field.FieldType));
                        }
                    }
                    return proxy;
                // Repeated fields are only turned into lists when the target is List<T>; any other
                // enumerable falls through to the default case.
                case IEnumerable list when type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>):
                    var result = (IList)Activator.CreateInstance(type);
                    foreach (var item in list)
                    {
                        // Each element is converted to T, so a repeated message field yields proxy
                        // objects rather than dtp messages.
                        result.Add(ConvertValue(item, type.GetGenericArguments()[0]));
                    }
                    return result;
                case Enum:
                    // Enums map by number, not by name: a dtp value 2 becomes the proxy member
                    // with value 2, even if no member has that value.
                    return Enum.ToObject(type, Convert.ToInt32(value));
                default:
                    // Values already assignable, such as strings, pass through unchanged. Others
                    // go through ChangeType, so uint 7 for a long field gives 7L, and a pair with
                    // no conversion throws.
                    return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
            }
        }
    }
}

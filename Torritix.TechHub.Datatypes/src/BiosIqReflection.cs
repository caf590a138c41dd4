#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.TechHub.Datatypes {

  /// <summary>Holder for reflection information generated from BiosIq.proto</summary>
  public static class BiosIqReflection {

    #region Descriptor
    /// <summary>File descriptor for BiosIq.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The getter does no work of its own. The static constructor runs before the first access to
      // any static member, so callers always see the fully built descriptor. If building it
      // failed, every access instead throws TypeInitializationException, and it keeps throwing for
      // the life of the process because a failed type initializer is never retried.
      get { return descriptor; }
    }
    /// <summary>
    /// This field is written exactly once, by the static constructor, and never changes afterwards.
    /// Its value is shared by every caller and by every message type listed below that reads its
    /// descriptor through this class. Code outside the static constructor must not assign it, or
    /// later reflection lookups could see a different descriptor than the one the message parsers
    /// were built against.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this constructor at most once and blocks other threads until it finishes, so
    /// building the descriptor needs no locking. The order of the two steps matters: the bytes must
    /// be decoded first because FromGeneratedCode parses them. Any exception thrown here, whether
    /// from decoding, from parsing or from a mismatch between the bytes and the type list, makes
    /// the whole class unusable for the rest of the process.
    /// </summary>
    static BiosIqReflection() {
      // string.Concat joins the pieces with no separator, so the line breaks have no effect on the
      // decoded bytes; they only split the literal into readable chunks. Convert.FromBase64String
      // throws FormatException on malformed input, such as a wrong character or bad padding.
      // Editing any single piece by hand can break the descriptor, so the whole literal should be
      // replaced together with the type list below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgxCaW9zSXEucHJvdG8SFkRlbGwuVGVjaEh1Yi5EYXRhdHlwZXMaHmdvb2ds",
            "ZS9wcm90b2J1Zi93cmFwcGVycy5wcm90bxofZ29vZ2xlL3Byb3RvYnVmL3Rp",
            "bWVzdGFtcC5wcm90byKEBgoSQmlvc0lxR2VuZXJpY0V2ZW50Ei8KCUV2ZW50",
            "TmFtZRgBIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRJCCgRU",
            "eXBlGAIgASgOMjQuRGVsbC5UZWNoSHViLkRhdGF0eXBlcy5CaW9zSXFHZW5l",
            "cmljRXZlbnQuRXZlbnRUeXBlEjIKDFNjZW5hcmlvTmFtZRgDIAEoCzIcLmdv",
            "b2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIsCgZTb3VyY2UYBCABKAsyHC5n",
            "b29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSRAoDQ2F0GAUgASgOMjcuRGVs",
            "bC5UZWNoSHViLkRhdGF0eXBlcy5CaW9zSXFHZW5lcmljRXZlbnQuQ2F0ZWdv",
            "cnlUeXBlEkkKCFByaW9yaXR5GAYgASgOMjcuRGVsbC5UZWNoSHViLkRhdGF0",
            "eXBlcy5CaW9zSXFHZW5lcmljRXZlbnQuUHJpb3JpdHlUeXBlEjYKEE9CU09M",
            "RVRFX0xvZ1RpbWUYByABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFs",
            "dWUSMgoOSXNNZmdUZWxlbWV0cnkYCCABKAsyGi5nb29nbGUucHJvdG9idWYu",
            "Qm9vbFZhbHVlEjUKBERhdGEYCSADKAsyJy5EZWxsLlRlY2hIdWIuRGF0YXR5",
            "cGVzLlNjZW5hcmlvRGF0YU1hcBIrCgdMb2dUaW1lGAogASgLMhouZ29vZ2xl",
            "LnByb3RvYnVmLlRpbWVzdGFtcBI2ChJJc0xvZ1RpbWVHZW5lcmF0ZWQYCyAB",
            "KAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlIhcKCUV2ZW50VHlwZRIK",
            "CgZBY3Rpb24QACIrCgxDYXRlZ29yeVR5cGUSCAoESW5mbxAAEggKBFdhcm4Q",
            "ARIHCgNFcnIQAiI4CgxQcmlvcml0eVR5cGUSBwoDTG93EAASBwoDTWVkEAES",
            "CAoESGlnaBACEgwKCENyaXRpY2FsEAMiiAEKD1NjZW5hcmlvRGF0YU1hcBJF",
            "CgdEYXRhTWFwGAEgAygLMjQuRGVsbC5UZWNoSHViLkRhdGF0eXBlcy5TY2Vu",
            "YXJpb0RhdGFNYXAuRGF0YU1hcEVudHJ5Gi4KDERhdGFNYXBFbnRyeRILCgNr",
            "ZXkYASABKAkSDQoFdmFsdWUYAiABKAk6AjgBIuMEChlCaW9zSXFNbWlvRWNQ",
            "cm9jaG90U3RhdHVzEjEKDUJwY2NTdXBwb3J0ZWQYASABKAsyGi5nb29nbGUu",
            "cHJvdG9idWYuQm9vbFZhbHVlEjEKDUJwY2NUcmlnZ2VyZWQYAiABKAsyGi5n",
            "b29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjEKDUlwY2NTdXBwb3J0ZWQYAyAB",
            "KAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjEKDUlwY2NUcmlnZ2Vy",
            "ZWQYBCABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjcKE1Bvd2Vy",
            "R3VhcmRTdXBwb3J0ZWQYBSABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZh",
            "bHVlEjcKE1Bvd2VyR3VhcmRUcmlnZ2VyZWQYBiABKAsyGi5nb29nbGUucHJv",
            "dG9idWYuQm9vbFZhbHVlEjEKDURwdGNTdXBwb3J0ZWQYByABKAsyGi5nb29n",
            "bGUucHJvdG9idWYuQm9vbFZhbHVlEjEKDURwdGNUcmlnZ2VyZWQYCCABKAsy",
            "Gi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjQKEENoYXJnZXJTdXBwb3J0",
            "ZWQYCSABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjQKEENoYXJn",
            "ZXJUcmlnZ2VyZWQYCiABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVl",
            "EjYKEVRvdGFsVHJpZ2dlckNvdW50GAsgASgLMhsuZ29vZ2xlLnByb3RvYnVm",
            "LkludDMyVmFsdWUi4gMKFUJpb3NJcU1taW9FY1BseFN0YXR1cxIoCgRJUEND",
            "GAEgASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIoCgRCUENDGAIg",
            "ASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIvCgtIaWdoVGhlcm1h",
            "bBgDIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5Cb29sVmFsdWUSMgoOQmF0dGVy",
            "eVRoZXJtYWwYBCABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjYK",
            "EkJhdHRlcnlBdXRoRmFpbHVyZRgFIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5C",
            "b29sVmFsdWUSPAoYQmF0dGVyeUNyaXRpY2FsQ29uZGl0aW9uGAYgASgLMhou",
            "Z29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIyCg5Vbmtub3duQWRhcHRlchgH",
            "IAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5Cb29sVmFsdWUSLgoKUG93ZXJHdWFy",
            "ZBgIIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5Cb29sVmFsdWUSNgoRVG90YWxU",
            "cmlnZ2VyQ291bnQYCSABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1",
            "ZSJNChdCaW9zSXFNbWlvRWNLYkJhY2tsaWdodBIyCg1Ib3RrZXlDb3VudGVy",
            "GAEgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUiowIKHUJpb3NJ",
            "cU1taW9FY05vbkRlbGxCYXR0U3RhdHVzEjsKF1ByaW1hcnlCYXR0ZXJ5U3Vw",
            "cG9ydGVkGAEgASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRI9ChlT",
            "ZWNvbmRhcnlCYXR0ZXJ5U3VwcG9ydGVkGAIgASgLMhouZ29vZ2xlLnByb3Rv",
            "YnVmLkJvb2xWYWx1ZRJBChxQcmltYXJ5QmF0dGVyeURldGVjdGlvbkNvdW50",
            "GAMgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSQwoeU2Vjb25k",
            "YXJ5QmF0dGVyeURldGVjdGlvbkNvdW50GAQgASgLMhsuZ29vZ2xlLnByb3Rv",
            "YnVmLkludDMyVmFsdWUirQMKFUJpb3NJcU1taW9FY0Jvb3RmbGFncxI0ChBR",
            "dWlja2Jvb3RFbmFibGVkGAEgASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xW",
            "YWx1ZRIxCg1FZGlhZ3NFbmFibGVkGAIgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LkJvb2xWYWx1ZRIxCg1TcGxhc2hFbmFibGVkGAMgASgLMhouZ29vZ2xlLnBy",
            "b3RvYnVmLkJvb2xWYWx1ZRIzCg9XYWtlRnJvbURvY2tMYW4YBCABKAsyGi5n",
            "b29nbGUucHJvdG9idWYuQm9vbFZhbHVlEi4KClJ0Y1Bvd2VyT24YBSABKAsy",
            "Gi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEi8KC0Jpb3NGbGFzaGVkGAYg",
            "ASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIvCgtXYWtlRnJvbUxh",
            "bhgHIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5Cb29sVmFsdWUSMQoNRmxhc2hS",
            "ZWNvdmVyeRgIIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5Cb29sVmFsdWUi7AEK",
            "HEJpb3NJcU1taW9FY0FjcGlXYWtldXBTb3VyY2USKAoEUFdSQhgBIAEoCzIa",
            "Lmdvb2dsZS5wcm90b2J1Zi5Cb29sVmFsdWUSJwoDTElEGAIgASgLMhouZ29v",
            "Z2xlLnByb3RvYnVmLkJvb2xWYWx1ZRInCgNVU0IYAyABKAsyGi5nb29nbGUu",
            "cHJvdG9idWYuQm9vbFZhbHVlEicKA1BNRRgEIAEoCzIaLmdvb2dsZS5wcm90",
            "b2J1Zi5Cb29sVmFsdWUSJwoDUlRDGAUgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LkJvb2xWYWx1ZSLhAwoVQmlvc0lxTW1pb0VjUG93ZXJEYXRhEiwKB1BlY2lQ",
            "bDEYASABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRIsCgdQZWNp",
            "UGwyGAIgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSMAoLUGVj",
            "aVBzeXNQbDIYAyABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRIs",
            "CgdQZWNpUGwzGAQgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUS",
            "LAoHUGVjaVBsNBgFIAEoCzIbLmdvb2dsZS5wcm90b2J1Zi5JbnQzMlZhbHVl",
            "EikKBFBtb24YBiABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRIo",
            "CgNSb3AYByABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRIpCgRE",
            "Z3B1GAggASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSKAoDUGRv",
            "GAkgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSNAoPUG93ZXJT",
            "aGlmdENvdW50GAogASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUi",
            "igEKE0Jpb3NJcU1taW9FY1J0Y0RhdGESNgoRQXV0b1J0Y1Jlc2V0Q291bnQY",
            "ASABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRI7ChZBdXRvUnRj",
            "UG93ZXJSZXNldENvdW50GAIgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMy",
            "VmFsdWUirgMKFEJpb3NJcU1taW9FY0NhYmxlT2NwEjQKEENhYmxlMU9jcFN1",
            "cHBvcnQYASABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEjQKEENh",
            "YmxlMk9jcFN1cHBvcnQYAiABKAsyGi5nb29nbGUucHJvdG9idWYuQm9vbFZh",
            "bHVlEjwKGENhYmxlMUN1cnJlbnRPY3BEZXRlY3RlZBgDIAEoCzIaLmdvb2ds",
            "ZS5wcm90b2J1Zi5Cb29sVmFsdWUSPAoYQ2FibGUyQ3VycmVudE9jcERldGVj",
            "dGVkGAQgASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRI9ChlDYWJs",
            "ZTFQcmV2aW91c09jcERldGVjdGVkGAUgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LkJvb2xWYWx1ZRI9ChlDYWJsZTJQcmV2aW91c09jcERldGVjdGVkGAYgASgL",
            "MhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIwCgtUb3RhbENvdW50cxgH",
            "IAEoCzIbLmdvb2dsZS5wcm90b2J1Zi5JbnQzMlZhbHVlIlQKIEJpb3NJcU1t",
            "aW9FY0dldFR5cGVDVG90YWxQb3J0TnVtEjAKC1RvdGFsQ291bnRzGAEgASgL",
            "MhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUi1wEKHEJpb3NJcU1taW9F",
            "Y0dldFR5cGVDUGRTdGF0dXMSMAoMVXNiMlVzYjNNb2RlGAEgASgLMhouZ29v",
            "Z2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIqCgZEcE1vZGUYAiABKAsyGi5nb29n",
            "bGUucHJvdG9idWYuQm9vbFZhbHVlEisKB1RidE1vZGUYAyABKAsyGi5nb29n",
            "bGUucHJvdG9idWYuQm9vbFZhbHVlEiwKCFVzYjRNb2RlGAQgASgLMhouZ29v",
            "Z2xlLnByb3RvYnVmLkJvb2xWYWx1ZSKqAQoYQmlvc0lxTW1pb0VjRGVsbERp",
            "YWdBY0lkEjEKDEFkYXB0ZXJQb3dlchgBIAEoCzIbLmdvb2dsZS5wcm90b2J1",
            "Zi5JbnQzMlZhbHVlEi0KCUFjUHJlc2VudBgCIAEoCzIaLmdvb2dsZS5wcm90",
            "b2J1Zi5Cb29sVmFsdWUSLAoIUHNpZFJlYWQYAyABKAsyGi5nb29nbGUucHJv",
            "dG9idWYuQm9vbFZhbHVlYgZwcm90bzM="));
      // The dependency array gives the wrapper and timestamp descriptors, which must already exist
      // and must match the imports recorded in the bytes. The outer GeneratedClrTypeInfo passes
      // null for file-level enums and extensions and then lists 14 message entries, whose order
      // must follow the message order in the descriptor. In each entry the property-name array
      // follows field order. BiosIqGenericEvent also declares three nested enum types.
      // ScenarioDataMap's nested array holds one null, for an internal map-entry message that has
      // no class of its own.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqGenericEvent), global::Torritix.TechHub.Datatypes.BiosIqGenericEvent.Parser, new[]{ "EventName", "Type", "ScenarioName", "Source", "Cat", "Priority", "OBSOLETELogTime", "IsMfgTelemetry", "Data", "LogTime", "IsLogTimeGenerated" }, null, new[]{ typeof(global::Torritix.TechHub.Datatypes.BiosIqGenericEvent.Types.EventType), typeof(global::Torritix.TechHub.Datatypes.BiosIqGenericEvent.Types.CategoryType), typeof(global::Torritix.TechHub.Datatypes.BiosIqGenericEvent.Types.PriorityType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.ScenarioDataMap), global::Torritix.TechHub.Datatypes.ScenarioDataMap.Parser, new[]{ "DataMap" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcProchotStatus), global::Torritix.TechHub.Datatypes.BiosIqMmioEcProchotStatus.Parser, new[]{ "BpccSupported", "BpccTriggered", "IpccSupported", "IpccTriggered", "PowerGuardSupported", "PowerGuardTriggered", "DptcSupported", "DptcTriggered", "ChargerSupported", "ChargerTriggered", "TotalTriggerCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcPlxStatus), global::Torritix.TechHub.Datatypes.BiosIqMmioEcPlxStatus.Parser, new[]{ "IPCC", "BPCC", "HighThermal", "BatteryThermal", "BatteryAuthFailure", "BatteryCriticalCondition", "UnknownAdapter", "PowerGuard", "TotalTriggerCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcKbBacklight), global::Torritix.TechHub.Datatypes.BiosIqMmioEcKbBacklight.Parser, new[]{ "HotkeyCounter" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcNonTorritixBattStatus), global::Torritix.TechHub.Datatypes.BiosIqMmioEcNonTorritixBattStatus.Parser, new[]{ "PrimaryBatterySupported", "SecondaryBatterySupported", "PrimaryBatteryDetectionCount", "SecondaryBatteryDetectionCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcBootflags), global::Torritix.TechHub.Datatypes.BiosIqMmioEcBootflags.Parser, new[]{ "QuickbootEnabled", "EdiagsEnabled", "SplashEnabled", "WakeFromDockLan", "RtcPowerOn", "BiosFlashed", "WakeFromLan", "FlashRecovery" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcAcpiWakeupSource), global::Torritix.TechHub.Datatypes.BiosIqMmioEcAcpiWakeupSource.Parser, new[]{ "PWRB", "LID", "USB", "PME", "RTC" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcPowerData), global::Torritix.TechHub.Datatypes.BiosIqMmioEcPowerData.Parser, new[]{ "PeciPl1", "PeciPl2", "PeciPsysPl2", "PeciPl3", "PeciPl4", "Pmon", "Rop", "Dgpu", "Pdo", "PowerShiftCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcRtcData), global::Torritix.TechHub.Datatypes.BiosIqMmioEcRtcData.Parser, new[]{ "AutoRtcResetCount", "AutoRtcPowerResetCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcCableOcp), global::Torritix.TechHub.Datatypes.BiosIqMmioEcCableOcp.Parser, new[]{ "Cable1OcpSupport", "Cable2OcpSupport", "Cable1CurrentOcpDetected", "Cable2CurrentOcpDetected", "Cable1PreviousOcpDetected", "Cable2PreviousOcpDetected", "TotalCounts" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcGetTypeCTotalPortNum), global::Torritix.TechHub.Datatypes.BiosIqMmioEcGetTypeCTotalPortNum.Parser, new[]{ "TotalCounts" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcGetTypeCPdStatus), global::Torritix.TechHub.Datatypes.BiosIqMmioEcGetTypeCPdStatus.Parser, new[]{ "Usb2Usb3Mode", "DpMode", "TbtMode", "Usb4Mode" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BiosIqMmioEcTorritixDiagAcId), global::Torritix.TechHub.Datatypes.BiosIqMmioEcTorritixDiagAcId.Parser, new[]{ "AdapterPower", "AcPresent", "PsidRead" }, null, null, null, null)
          }));
    }
    #endregion
  }
}
#endregion Designer generated code

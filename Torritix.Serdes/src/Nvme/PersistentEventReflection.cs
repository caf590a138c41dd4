#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.Serdes.Nvme {
  /// <summary>Holder for reflection information generated from torritix/serdes/nvme/log_page/persistent_event.proto</summary>
  public static class PersistentEventReflection {
    #region Descriptor
    /// <summary>File descriptor for torritix/serdes/nvme/log_page/persistent_event.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field that the static constructor fills. C# guarantees that constructor has
      // finished before this getter first runs, so callers never see an unset value. If the
      // constructor threw, this access and every later use of the class throws
      // TypeInitializationException instead of returning anything.
      get { return descriptor; }
    }
    /// <summary>
    /// Written once, at the end of the static constructor, and nowhere else. After that it holds
    /// the fully linked FileDescriptor, which carries the message, field, enum and oneof metadata
    /// that the type info below names.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs at most once per application domain, on the first access to any static member, and the
    /// runtime serializes concurrent first accesses. It reads the three dependency Descriptor
    /// properties while building its own descriptor. That read starts their static constructors
    /// first, so those files are fully built before this one links against them.
    /// </summary>
    static PersistentEventReflection() {
      // The Base64 text is split into literal pieces only to keep the lines short. string.Concat
      // rejoins them before decoding, so the pieces must stay in order and unaltered. One changed
      // character either makes FromBase64String throw FormatException or yields bytes that no
      // longer parse as a descriptor. Either failure surfaces as TypeInitializationException on
      // first use of the class. The decoded bytes are a serialized FileDescriptorProto, the form
      // FromGeneratedCode expects.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CjBkZWxsL3NlcmRlcy9udm1lL2xvZ19wYWdlL3BlcnNpc3RlbnRfZXZlbnQu",
            "cHJvdG8SEGRlbGwuc2VyZGVzLm52bWUaK2RlbGwvc2VyZGVzL252bWUvbG9n",
            "X3BhZ2UvaGVhbHRoX2luZm8ucHJvdG8aGWRlbGwvc2VyZGVzL3ByZWx1ZGUu",
            "cHJvdG8aH2dvb2dsZS9wcm90b2J1Zi90aW1lc3RhbXAucHJvdG8i2BoKD1Bl",
            "cnNpc3RlbnRFdmVudBJWChVoZWFsdGhfc25hcHNob3RfZXZlbnQYASABKAsy",
            "NS5kZWxsLnNlcmRlcy5udm1lLlBlcnNpc3RlbnRFdmVudC5IZWFsdGhTbmFw",
            "c2hvdEV2ZW50SAASVQoUZmlybXdhcmVjb21taXRfZXZlbnQYAiABKAsyNS5k",
            "ZWxsLnNlcmRlcy5udm1lLlBlcnNpc3RlbnRFdmVudC5GaXJtd2FyZUNvbW1p",
            "dEV2ZW50SAASWAoWdGltZXN0YW1wX2NoYW5nZV9ldmVudBgDIAEoCzI2LmRl",
            "bGwuc2VyZGVzLm52bWUuUGVyc2lzdGVudEV2ZW50LlRpbWVzdGFtcENoYW5n",
            "ZUV2ZW50SAASWAoXcG93ZXJfb25fb3JfcmVzZXRfZXZlbnQYBCABKAsyNS5k",
            "ZWxsLnNlcmRlcy5udm1lLlBlcnNpc3RlbnRFdmVudC5Qb3dlck9uT3JSZXNl",
            "dEV2ZW50SAASWwoYbnZtX2hhcmR3YXJlX2Vycm9yX2V2ZW50GAUgASgLMjcu",
            "ZGVsbC5zZXJkZXMubnZtZS5QZXJzaXN0ZW50RXZlbnQuTnZtSGFyZHdhcmVF",
            "cnJvckV2ZW50SAAaqAIKBkhlYWRlchJJCgpldmVudF90eXBlGAEgASgOMjUu",
            "ZGVsbC5zZXJkZXMubnZtZS5QZXJzaXN0ZW50RXZlbnQuUGVyc2lzdGVudEV2",
            "ZW50VHlwZRIbChNldmVudF90eXBlX3JldmlzaW9uGAIgASgFEhsKE2V2ZW50",
            "X2hlYWRlcl9sZW5ndGgYAyABKAUSHQoVY29udHJvbGxlcl9pZGVudGlmaWVy",
            "GAUgASgFEjMKD2V2ZW50X3RpbWVzdGFtcBgGIAEoCzIaLmdvb2dsZS5wcm90",
            "b2J1Zi5UaW1lc3RhbXASIwobdmVuZG9yX3NwZWNpZmljX2luZm9fbGVuZ3Ro",
            "GA0gASgFEhQKDGV2ZW50X2xlbmd0aBgOIAEoBUoECAQQBUoECAcQDRqBAQoT",
            "SGVhbHRoU25hcHNob3RFdmVudBI4CgZoZWFkZXIYASABKAsyKC5kZWxsLnNl",
            "cmRlcy5udm1lLlBlcnNpc3RlbnRFdmVudC5IZWFkZXISMAoKZXZlbnRfZGF0",
            "YRgCIAEoCzIcLmRlbGwuc2VyZGVzLm52bWUuSGVhbHRoSW5mbxqsAgoTRmly",
            "bXdhcmVDb21taXRFdmVudBI4CgZoZWFkZXIYASABKAsyKC5kZWxsLnNlcmRl",
            "cy5udm1lLlBlcnNpc3RlbnRFdmVudC5IZWFkZXISHQoVb2xkX2Zpcm13YXJl",
            "X3JldmlzaW9uGAIgASgJEh0KFW5ld19maXJtd2FyZV9yZXZpc2lvbhgDIAEo",
            "CRIeChZmaXJtd2FyZV9jb21taXRfYWN0aW9uGAQgASgFEhUKDWZpcm13YXJl",
            "X3Nsb3QYBSABKAUSGAoQc3RhdHVzX2NvZGVfdHlwZRgGIAEoBRIXCg9zdGF0",
            "dXNfcmV0dXJuZWQYByABKAUSMwordmVuZG9yX2Fzc2lnbmVkX2Zpcm13YXJl",
            "X2NvbW1pdF9yZXN1bHRfY29kZRgIIAEoBRqqAQoUVGltZXN0YW1wQ2hhbmdl",
            "RXZlbnQSOAoGaGVhZGVyGAEgASgLMiguZGVsbC5zZXJkZXMubnZtZS5QZXJz",
            "aXN0ZW50RXZlbnQuSGVhZGVyEjYKEnByZXZpb3VzX3RpbWVzdGFtcBgCIAEo",
            "CzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASIAoYbWlsbGlzZWNvbmRz",
            "X3NpbmNlX3Jlc2V0GAMgASgDGr4DChNQb3dlck9uT3JSZXNldEV2ZW50EjgK",
            "BmhlYWRlchgBIAEoCzIoLmRlbGwuc2VyZGVzLm52bWUuUGVyc2lzdGVudEV2",
            "ZW50LkhlYWRlchIZChFmaXJtd2FyZV9yZXZpc2lvbhgCIAEoCRJoChVjb250",
            "cm9sbGVyX3Jlc2V0X2luZm8YAyADKAsySS5kZWxsLnNlcmRlcy5udm1lLlBl",
            "cnNpc3RlbnRFdmVudC5Qb3dlck9uT3JSZXNldEV2ZW50LkNvbnRyb2xsZXJS",
            "ZXNldEluZm8a5wEKE0NvbnRyb2xsZXJSZXNldEluZm8SFQoNY29udHJvbGxl",
            "cl9pZBgBIAEoBRIbChNmaXJtd2FyZV9hY3RpdmF0aW9uGAIgASgFEh0KFW9w",
            "ZXJhdGlvbl9pbl9wcm9ncmVzcxgDIAEoBRIeChZjb250cm9sbGVyX3Bvd2Vy",
            "X2N5Y2xlGBAgASgNEh0KFXBvd2VyX29uX21pbGxpc2Vjb25kcxgRIAEoAxI4",
            "ChRjb250cm9sbGVyX3RpbWVzdGFtcBgSIAEoCzIaLmdvb2dsZS5wcm90b2J1",
            "Zi5UaW1lc3RhbXBKBAgEEBAasAcKFU52bUhhcmR3YXJlRXJyb3JFdmVudBI4",
            "CgZoZWFkZXIYASABKAsyKC5kZWxsLnNlcmRlcy5udm1lLlBlcnNpc3RlbnRF",
            "dmVudC5IZWFkZXISZQoKZXZlbnRfY29kZRgCIAEoDjJRLmRlbGwuc2VyZGVz",
            "Lm52bWUuUGVyc2lzdGVudEV2ZW50Lk52bUhhcmR3YXJlRXJyb3JFdmVudC5O",
            "dm1IYXJkd2FyZUVycm9yRXZlbnRDb2RlEhkKD3Vuc2FmZV9zaHV0ZG93bhgm",
            "IAEoDEgAIrgFChlOdm1IYXJkd2FyZUVycm9yRXZlbnRDb2RlEikKJU5WTV9I",
            "QVJEV0FSRV9FUlJPUl9FVkVOVF9DT0RFX1VOS05PV04QABI4CjROVk1fSEFS",
            "RFdBUkVfRVJST1JfRVZFTlRfQ09ERV9QQ0lFX0NPUlJFQ1RBQkxFX0VSUk9S",
            "EAESRApATlZNX0hBUkRXQVJFX0VSUk9SX0VWRU5UX0NPREVfUENJRV9VTkNP",
            "UlJFQ1RBQkxFX05PTl9GQVRBTF9FUlJPUhACEkAKPE5WTV9IQVJEV0FSRV9F",
            "UlJPUl9FVkVOVF9DT0RFX1BDSUVfVU5DT1JSRUNUQUJMRV9GQVRBTF9FUlJP",
            "UhADEjkKNU5WTV9IQVJEV0FSRV9FUlJPUl9FVkVOVF9DT0RFX1BDSUVfTElO",
            "S19TVEFUVVNfQ0hBTkdFEAQSNgoyTlZNX0hBUkRXQVJFX0VSUk9SX0VWRU5U",
            "X0NPREVfUENJRV9MSU5LX05PVF9BQ1RJVkUQBRI8CjhOVk1fSEFSRFdBUkVf",
            "RVJST1JfRVZFTlRfQ09ERV9DUklUSUNBTF9XQVJOSU5HX0NPTkRJVElPThAG",
            "EkwKSE5WTV9IQVJEV0FSRV9FUlJPUl9FVkVOVF9DT0RFX0VORFVSQU5DRV9H",
            "Uk9VUF9DUklUSUNBTF9XQVJOSU5HX0NPTkRJVElPThAHEjEKLU5WTV9IQVJE",
            "V0FSRV9FUlJPUl9FVkVOVF9DT0RFX1VOU0FGRV9TSFVURE9XThAIEjkKNU5W",
            "TV9IQVJEV0FSRV9FUlJPUl9FVkVOVF9DT0RFX0NPTlRST0xMRVJfRkFUQUxf",
            "U1RBVFVTEAkSQQo9TlZNX0hBUkRXQVJFX0VSUk9SX0VWRU5UX0NPREVfTUVE",
            "SUFfQU5EX0RBVEFfSU5URUdSSVRZX1NUQVRVUxAKQiAKHmFkZGl0aW9uYWxf",
            "aGFyZHdhcmVfZXJyb3JfaW5mbyL8BAoTUGVyc2lzdGVudEV2ZW50VHlwZRIh",
            "Ch1QRVJTSVNURU5UX0VWRU5UX1RZUEVfVU5LTk9XThAAEikKJVBFUlNJU1RF",
            "TlRfRVZFTlRfVFlQRV9IRUFMVEhfU05BUFNIT1QQARIpCiVQRVJTSVNURU5U",
            "X0VWRU5UX1RZUEVfRklSTVdBUkVfQ09NTUlUEAISKgomUEVSU0lTVEVOVF9F",
            "VkVOVF9UWVBFX1RJTUVTVEFNUF9DSEFOR0UQAxIrCidQRVJTSVNURU5UX0VW",
            "RU5UX1RZUEVfUE9XRVJfT05fT1JfUkVTRVQQBBIsCihQRVJTSVNURU5UX0VW",
            "RU5UX1RZUEVfTlZNX0hBUkRXQVJFX0VSUk9SEAUSKgomUEVSU0lTVEVOVF9F",
            "VkVOVF9UWVBFX0NIQU5HRV9OQU1FU1BBQ0UQBhIqCiZQRVJTSVNURU5UX0VW",
            "RU5UX1RZUEVfRk9STUFUX05WTV9TVEFSVBAHEi8KK1BFUlNJU1RFTlRfRVZF",
            "TlRfVFlQRV9GT1JNQVRfTlZNX0NPTVBMRVRJT04QCBIoCiRQRVJTSVNURU5U",
            "X0VWRU5UX1RZUEVfU0FOSVRJWkVfU1RBUlQQCRItCilQRVJTSVNURU5UX0VW",
            "RU5UX1RZUEVfU0FOSVRJWkVfQ09NUExFVElPThAKEiUKIVBFUlNJU1RFTlRf",
            "RVZFTlRfVFlQRV9TRVRfRkVBVFVSRRALEi8KK1BFUlNJU1RFTlRfRVZFTlRf",
            "VFlQRV9URUxFTUVUUllfTE9HX0NSRUFURUQQDBIrCidQRVJTSVNURU5UX0VW",
            "RU5UX1RZUEVfVEhFUk1BTF9FWENVUlNJT04QDUIHCgVldmVudCK2BAoSUGVy",
            "c2lzdGVudEV2ZW50TG9nEjsKBmhlYWRlchgBIAEoCzIrLmRlbGwuc2VyZGVz",
            "Lm52bWUuUGVyc2lzdGVudEV2ZW50TG9nLkhlYWRlchIwCgVldmVudBgCIAMo",
            "CzIhLmRlbGwuc2VyZGVzLm52bWUuUGVyc2lzdGVudEV2ZW50GrADCgZIZWFk",
            "ZXISFgoObG9nX2lkZW50aWZpZXIYASABKAUSHgoWdG90YWxfbnVtYmVyX29m",
            "X2V2ZW50cxgFIAEoDRIYChB0b3RhbF9sb2dfbGVuZ3RoGAYgASgEEhQKDGxv",
            "Z19yZXZpc2lvbhgHIAEoBRIZChFsb2dfaGVhZGVyX2xlbmd0aBgJIAEoBRIt",
            "Cgl0aW1lc3RhbXAYCiABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "EhYKDnBvd2VyX29uX2hvdXJzGAsgASgMEhkKEXBvd2VyX2N5Y2xlX2NvdW50",
            "GAwgASgEEhUKDXBjaV92ZW5kb3JfaWQYDSABKAUSHwoXcGNpX3N1YnN5c3Rl",
            "bV92ZW5kb3JfaWQYDiABKAUSFQoNc2VyaWFsX251bWJlchgPIAEoCRIUCgxt",
            "b2RlbF9udW1iZXIYECABKAkSKQohbnZtX3N1YnN5c3RlbV9udm1lX3F1YWxp",
            "ZmllZF9uYW1lGBEgASgJEh8KF3N1cHBvcnRlZF9ldmVudHNfYml0bWFwGH4g",
            "ASgMSgQIAhAFSgQICBAJSgQIEhB+IoMBChZQZXJzaXN0ZW50RXZlbnRMb2dM",
            "b3JlEiUKB3ByZWx1ZGUYASABKAsyFC5kZWxsLnNlcmRlcy5QcmVsdWRlEkIK",
            "FHBlcnNpc3RlbnRfZXZlbnRfbG9nGAIgASgLMiQuZGVsbC5zZXJkZXMubnZt",
            "ZS5QZXJzaXN0ZW50RXZlbnRMb2ciUQoXUGVyc2lzdGVudEV2ZW50TG9nQ3Jh",
            "dGUSNgoEbG9yZRgBIAMoCzIoLmRlbGwuc2VyZGVzLm52bWUuUGVyc2lzdGVu",
            "dEV2ZW50TG9nTG9yZSKNBAoTUGVyc2lzdGVudEV2ZW50TmV3cxJACgtwYWdl",
            "X2hlYWRlchgBIAEoCzIrLmRlbGwuc2VyZGVzLm52bWUuUGVyc2lzdGVudEV2",
            "ZW50TG9nLkhlYWRlchJUChVoZWFsdGhfc25hcHNob3RfZXZlbnQYHyABKAsy",
            "NS5kZWxsLnNlcmRlcy5udm1lLlBlcnNpc3RlbnRFdmVudC5IZWFsdGhTbmFw",
            "c2hvdEV2ZW50ElMKFGZpcm13YXJlY29tbWl0X2V2ZW50GCAgASgLMjUuZGVs",
            "bC5zZXJkZXMubnZtZS5QZXJzaXN0ZW50RXZlbnQuRmlybXdhcmVDb21taXRF",
            "dmVudBJWChZ0aW1lc3RhbXBfY2hhbmdlX2V2ZW50GCEgASgLMjYuZGVsbC5z",
            "ZXJkZXMubnZtZS5QZXJzaXN0ZW50RXZlbnQuVGltZXN0YW1wQ2hhbmdlRXZl",
            "bnQSVgoXcG93ZXJfb25fb3JfcmVzZXRfZXZlbnQYIiABKAsyNS5kZWxsLnNl",
            "cmRlcy5udm1lLlBlcnNpc3RlbnRFdmVudC5Qb3dlck9uT3JSZXNldEV2ZW50",
            "ElkKGG52bV9oYXJkd2FyZV9lcnJvcl9ldmVudBgjIAEoCzI3LmRlbGwuc2Vy",
            "ZGVzLm52bWUuUGVyc2lzdGVudEV2ZW50Lk52bUhhcmR3YXJlRXJyb3JFdmVu",
            "dEITqgIQRGVsbC5TZXJkZXMuTnZtZWIGcHJvdG8z"));
      // FromGeneratedCode parses the bytes, links them to the dependency descriptors, and attaches
      // the CLR type info. The dependencies passed must match the imports recorded in the bytes,
      // or building throws. In each message entry, property names pair with fields in declaration
      // order. The next array names oneofs: Event for PersistentEvent, AdditionalHardwareErrorInfo
      // for NvmHardwareErrorEvent. Nested enums and nested types follow. The nesting mirrors the
      // messages, for example ControllerResetInfo sits under PowerOnOrResetEvent.
      // PersistentEventNews passes no oneof names, so its event properties are ordinary fields.
      // Every listed name must match a real property on its class.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Torritix.Serdes.Nvme.HealthInfoReflection.Descriptor, global::Torritix.Serdes.PreludeReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent), global::Torritix.Serdes.Nvme.PersistentEvent.Parser, new[]{ "HealthSnapshotEvent", "FirmwarecommitEvent", "TimestampChangeEvent", "PowerOnOrResetEvent", "NvmHardwareErrorEvent" }, new[]{ "Event" }, new[]{ typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType) }, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header), global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header.Parser, new[]{ "EventType", "EventTypeRevision", "EventHeaderLength", "ControllerIdentifier", "EventTimestamp", "VendorSpecificInfoLength", "EventLength" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent), global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent.Parser, new[]{ "Header", "EventData" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent), global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent.Parser, new[]{ "Header", "OldFirmwareRevision", "NewFirmwareRevision", "FirmwareCommitAction", "FirmwareSlot", "StatusCodeType", "StatusReturned", "VendorAssignedFirmwareCommitResultCode" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent), global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent.Parser, new[]{ "Header", "PreviousTimestamp", "MillisecondsSinceReset" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent), global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Parser, new[]{ "Header", "FirmwareRevision", "ControllerResetInfo" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo), global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo.Parser, new[]{ "ControllerId", "FirmwareActivation", "OperationInProgress", "ControllerPowerCycle", "PowerOnMilliseconds", "ControllerTimestamp" }, null, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent), global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Parser, new[]{ "Header", "EventCode", "UnsafeShutdown" }, new[]{ "AdditionalHardwareErrorInfo" }, new[]{ typeof(global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode) }, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEventLog), global::Torritix.Serdes.Nvme.PersistentEventLog.Parser, new[]{ "Header", "Event" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEventLog.Types.Header), global::Torritix.Serdes.Nvme.PersistentEventLog.Types.Header.Parser, new[]{ "LogIdentifier", "TotalNumberOfEvents", "TotalLogLength", "LogRevision", "LogHeaderLength", "Timestamp", "PowerOnHours", "PowerCycleCount", "PciVendorId", "PciSubsystemVendorId", "SerialNumber", "ModelNumber", "NvmSubsystemNvmeQualifiedName", "SupportedEventsBitmap" }, null, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEventLogLore), global::Torritix.Serdes.Nvme.PersistentEventLogLore.Parser, new[]{ "Prelude", "PersistentEventLog" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEventLogCrate), global::Torritix.Serdes.Nvme.PersistentEventLogCrate.Parser, new[]{ "Lore" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.Serdes.Nvme.PersistentEventNews), global::Torritix.Serdes.Nvme.PersistentEventNews.Parser, new[]{ "PageHeader", "HealthSnapshotEvent", "FirmwarecommitEvent", "TimestampChangeEvent", "PowerOnOrResetEvent", "NvmHardwareErrorEvent" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code

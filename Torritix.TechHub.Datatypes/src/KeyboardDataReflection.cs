/*
 * Builds the protobuf reflection descriptor for KeyboardData.proto once and exposes it through
 * Descriptor. The static constructor decodes the embedded serialized descriptor and links it to
 * the wrapper and timestamp well-known-type descriptors it imports. It also ties the KeyboardData
 * class and its parser to the descriptor's message, so reflection can map each field to one of
 * fifteen named C# properties.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.TechHub.Datatypes {

  /// <summary>Holder for reflection information generated from KeyboardData.proto</summary>
  public static class KeyboardDataReflection {
    #region Descriptor
    /// <summary>File descriptor for KeyboardData.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The runtime runs the static constructor before this getter first executes, so callers
      // never see an unset value.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only once, in the static constructor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static KeyboardDataReflection() {
      // The joined string pieces decode into serialized descriptor bytes. Invalid base64 would
      // throw here and fail type initialization, making every later use of this class throw
      // TypeInitializationException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChJLZXlib2FyZERhdGEucHJvdG8SFkRlbGwuVGVjaEh1Yi5EYXRhdHlwZXMa",
            "Hmdvb2dsZS9wcm90b2J1Zi93cmFwcGVycy5wcm90bxofZ29vZ2xlL3Byb3Rv",
            "YnVmL3RpbWVzdGFtcC5wcm90byL3BQoMS2V5Ym9hcmREYXRhEioKBE5hbWUY",
            "ASABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSLQoJSXNQcmVz",
            "ZW50GAIgASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRIuCghEZXZp",
            "Y2VJRBgDIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIxCgtE",
            "ZXNjcmlwdGlvbhgEIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1",
            "ZRIwCgpFbnVtZXJhdG9yGAUgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmlu",
            "Z1ZhbHVlEjIKDE1hbnVmYWN0dXJlchgGIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZRIpCgNQRE8YByABKAsyHC5nb29nbGUucHJvdG9idWYu",
            "U3RyaW5nVmFsdWUSLQoHU2VydmljZRgIIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZRIuCghQblBDbGFzcxgJIAEoCzIcLmdvb2dsZS5wcm90",
            "b2J1Zi5TdHJpbmdWYWx1ZRIwCgpEcml2ZXJOYW1lGAogASgLMhwuZ29vZ2xl",
            "LnByb3RvYnVmLlN0cmluZ1ZhbHVlEjMKDURyaXZlclZlcnNpb24YCyABKAsy",
            "HC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSNwoTRHJpdmVyRGF0ZVRp",
            "bWVTdGFtcBgMIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASNAoO",
            "RHJpdmVyUHJvdmlkZXIYDSABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5n",
            "VmFsdWUSMAoKQ2FwYWJpbGl0eRgOIAMoCzIcLmdvb2dsZS5wcm90b2J1Zi5T",
            "dHJpbmdWYWx1ZRIxCgtIYXJkd2FyZUlkcxgPIAMoCzIcLmdvb2dsZS5wcm90",
            "b2J1Zi5TdHJpbmdWYWx1ZWIGcHJvdG8z"));
      // The outer type info has no file-level enums or extensions, and KeyboardData is its only
      // message. Reflection pairs the property names with descriptor fields by position, so their
      // order must follow field order in the descriptor.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.KeyboardData), global::Torritix.TechHub.Datatypes.KeyboardData.Parser, new[]{ "Name", "IsPresent", "DeviceID", "Description", "Enumerator", "Manufacturer", "PDO", "Service", "PnPClass", "DriverName", "DriverVersion", "DriverDateTimeStamp", "DriverProvider", "Capability", "HardwareIds" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code

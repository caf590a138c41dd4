/*
 * Builds the protobuf reflection descriptor for the SystemInformation message once per process and
 * exposes it through a read-only static property. The static constructor decodes an embedded
 * serialized file descriptor and links it to the wrapper and timestamp descriptors it depends on.
 * It then binds the descriptor to the SystemInformation CLR type, its parser, its property names
 * and its two nested enum types.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.TechHub.Datatypes {

  /// <summary>Holder for reflection information generated from SystemInformation.proto</summary>
  public static class SystemInformationReflection {

    #region Descriptor
    /// <summary>File descriptor for SystemInformation.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field set by the static constructor; the runtime runs that constructor before
      // this first read, so callers never see it unset unless construction threw, which surfaces
      // as a TypeInitializationException.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once, in the static constructor, and never changed afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once per application domain, thread-safely, before any static member
    /// is used.
    /// </summary>
    static SystemInformationReflection() {
      // The fragments are joined into one Base64 string before decoding; a malformed fragment
      // makes FromBase64String throw FormatException and type initialization fail.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChdTeXN0ZW1JbmZvcm1hdGlvbi5wcm90bxIWRGVsbC5UZWNoSHViLkRhdGF0",
            "eXBlcxoeZ29vZ2xlL3Byb3RvYnVmL3dyYXBwZXJzLnByb3RvGh9nb29nbGUv",
            "cHJvdG9idWYvdGltZXN0YW1wLnByb3RvIpcLChFTeXN0ZW1JbmZvcm1hdGlv",
            "bhIxCgtCaW9zVmVyc2lvbhgBIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJp",
            "bmdWYWx1ZRJQCgtDaGFzc2lzVHlwZRgCIAEoDjI7LkRlbGwuVGVjaEh1Yi5E",
            "YXRhdHlwZXMuU3lzdGVtSW5mb3JtYXRpb24uU3lzdGVtQ2hhc3Npc1R5cGUS",
            "WgoQQ2hhc3Npc0NhdGFsb2d1ZRgDIAEoDjJALkRlbGwuVGVjaEh1Yi5EYXRh",
            "dHlwZXMuU3lzdGVtSW5mb3JtYXRpb24uU3lzdGVtQ2hhc3Npc0NhdGFsb2d1",
            "ZRIqCgROYW1lGAQgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "EjAKClNlcnZpY2VUYWcYBSABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5n",
            "VmFsdWUSLgoIQXNzZXRUYWcYBiABKAsyHC5nb29nbGUucHJvdG9idWYuU3Ry",
            "aW5nVmFsdWUSMwoPTWFudWZhY3R1cmVEYXRlGAcgASgLMhouZ29vZ2xlLnBy",
            "b3RvYnVmLlRpbWVzdGFtcBIyCg5GaXJzdFBvd2VyRGF0ZRgIIAEoCzIaLmdv",
            "b2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASLgoISG9zdG5hbWUYCSABKAsyHC5n",
            "b29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSMAoKQ2FwYWJpbGl0eRgKIAMo",
            "CzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIyCgxNYW51ZmFjdHVy",
            "ZXIYCyABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUilAUKEVN5",
            "c3RlbUNoYXNzaXNUeXBlEhkKFUNoYXNzaXNUeXBlUmVzZXJ2ZWRJRBAAEhQK",
            "EE90aGVyQ2hhc3Npc1R5cGUQARIWChJVbmtub3duQ2hhc3Npc1R5cGUQAhIL",
            "CgdEZXNrdG9wEAMSFQoRTG93UHJvZmlsZURlc2t0b3AQBBIMCghQaXp6YUJv",
            "eBAFEg0KCU1pbmlUb3dlchAGEgkKBVRvd2VyEAcSDAoIUG9ydGFibGUQCBIK",
            "CgZMYXB0b3AQCRIMCghOb3RlYm9vaxAKEgwKCEhhbmRIZWxkEAsSEgoORG9j",
            "a2luZ1N0YXRpb24QDBIMCghBbGxJbk9uZRANEg8KC1N1Yk5vdGVib29rEA4S",
            "DwoLU3BhY2VTYXZpbmcQDxIMCghMdW5jaEJveBAQEhUKEU1haW5TZXJ2ZXJD",
            "aGFzc2lzEBESFAoQRXhwYW5zaW9uQ2hhc3NpcxASEg4KClN1YkNoYXNzaXMQ",
            "ExIXChNCdXNFeHBhbnNpb25DaGFzc2lzEBQSFQoRUGVyaXBoZXJhbENoYXNz",
            "aXMQFRIPCgtSQUlEQ2hhc3NpcxAWEhQKEFJhY2tNb3VudENoYXNzaXMQFxIQ",
            "CgxTZWFsZWRDYXNlUEMQGBIWChJNdWx0aVN5c3RlbUNoYXNzaXMQGRIOCgpD",
            "b21wYWN0UENJEBoSDwoLQWR2YW5jZWRUQ0EQGxIJCgVCbGFkZRAcEhIKDkJs",
            "YWRlRW5jbG9zdXJlEB0SCgoGVGFibGV0EB4SDwoLQ29udmVydGlibGUQHxIO",
            "CgpEZXRhY2hhYmxlECASDgoKSW9UR2F0ZXdheRAhEg4KCkVtYmVkZGVkUEMQ",
            "IhIKCgZNaW5pUEMQIxILCgdTdGlja1BDECQifQoWU3lzdGVtQ2hhc3Npc0Nh",
            "dGFsb2d1ZRIiCh5DaGFzc2lzVHlwZUNhdGFsb2d1ZVJlc2VydmVkSUQQABIU",
            "ChBEZXNrdG9wQ2F0YWxvZ3VlEAESEwoPTGFwdG9wQ2F0YWxvZ3VlEAISFAoQ",
            "VW5rbm93bkNhdGFsb2d1ZRADYgZwcm90bzM="));
      // The dependency array supplies the wrapper and timestamp descriptors the decoded file
      // imports. The eleven property names must follow the message's field order, with BiosVersion
      // first and Manufacturer last, so each field maps to its accessor. The nulls mean there are
      // no file-level enums or extensions, no oneofs, and no nested messages. The enum array lists
      // the chassis type enum before the catalogue enum.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.SystemInformation), global::Torritix.TechHub.Datatypes.SystemInformation.Parser, new[]{ "BiosVersion", "ChassisType", "ChassisCatalogue", "Name", "ServiceTag", "AssetTag", "ManufactureDate", "FirstPowerDate", "Hostname", "Capability", "Manufacturer" }, null, new[]{ typeof(global::Torritix.TechHub.Datatypes.SystemInformation.Types.SystemChassisType), typeof(global::Torritix.TechHub.Datatypes.SystemInformation.Types.SystemChassisCatalogue) }, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code

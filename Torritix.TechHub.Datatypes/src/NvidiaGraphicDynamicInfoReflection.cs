/*
 * Builds the Protobuf file descriptor that links the NvidiaGraphicDynamicInfo message type to its
 * schema and exposes it through a static property. A static field initializer creates the
 * descriptor once, when the class is first used. It decodes a base64 serialized descriptor,
 * resolves it against the wrappers descriptor it depends on, and binds the message's CLR type,
 * parser and twelve property names to it.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.TechHub.Datatypes {
  public static class NvidiaGraphicDynamicInfoReflection {
    /// <summary>
    /// Returns the cached field, so every caller gets the same descriptor instance and nothing is
    /// rebuilt on later reads.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// FromGeneratedCode parses the decoded bytes and resolves the types they reference against the
    /// dependency array. The CLR type info maps each message to its class, parser and property
    /// names, matched by position, so the names must stay in the schema's field order.
    /// </summary>
    static pbr::FileDescriptor descriptor = pbr::FileDescriptor.FromGeneratedCode(
        global::System.Convert.FromBase64String(
            "Ch5OdmlkaWFHcmFwaGljRHluYW1pY0luZm8ucHJvdG8SFkRlbGwuVGVjaEh1" +
            "Yi5EYXRhdHlwZXMaHmdvb2dsZS9wcm90b2J1Zi93cmFwcGVycy5wcm90byLT" +
            "BQoYTnZpZGlhR3JhcGhpY0R5bmFtaWNJbmZvEjcKEUF2YWlsYWJsZU1lbW9y" +
            "eU1iGAEgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlVJbnQzMlZhbHVlEjMKDVRv" +
            "dGFsTWVtb3J5TWIYAiABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDMyVmFs" +
            "dWUSNAoOR3B1VXRpbGl6YXRpb24YAyABKAsyHC5nb29nbGUucHJvdG9idWYu" +
            "VUludDMyVmFsdWUSNAoOTWVtVXRpbGl6YXRpb24YBCABKAsyHC5nb29nbGUu" +
            "cHJvdG9idWYuVUludDMyVmFsdWUSNwoRRW5naW5lVXRpbGl6YXRpb24YBSAB" +
            "KAsyHC5nb29nbGUucHJvdG9idWYuVUludDMyVmFsdWUSNAoOQnVzVXRpbGl6" +
            "YXRpb24YBiABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDMyVmFsdWUSNQoP" +
            "RmFuU3BlZWRQZXJjZW50GAcgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlVJbnQz" +
            "MlZhbHVlEj4KGEN1cnJlbnRHcHVGcmVxdWVuY3lJbktoehgIIAEoCzIcLmdv" +
            "b2dsZS5wcm90b2J1Zi5VSW50MzJWYWx1ZRI7ChVCYXNlR3B1RnJlcXVlbmN5" +
            "SW5LaHoYCSABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDMyVmFsdWUSQQob" +
            "Q3VycmVudE1lbW9yeUZyZXF1ZW5jeUluS2h6GAogASgLMhwuZ29vZ2xlLnBy" +
            "b3RvYnVmLlVJbnQzMlZhbHVlEj4KGEJhc2VNZW1vcnlGcmVxdWVuY3lJbkto" +
            "ehgLIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5VSW50MzJWYWx1ZRI3ChJUZW1w" +
            "ZXJhdHVyZUNlbHNpdXMYDCABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJW" +
            "YWx1ZWIGcHJvdG8z"),
        new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.NvidiaGraphicDynamicInfo), global::Torritix.TechHub.Datatypes.NvidiaGraphicDynamicInfo.Parser, new[]{ "AvailableMemoryMb", "TotalMemoryMb", "GpuUtilization", "MemUtilization", "EngineUtilization", "BusUtilization", "FanSpeedPercent", "CurrentGpuFrequencyInKhz", "BaseGpuFrequencyInKhz", "CurrentMemoryFrequencyInKhz", "BaseMemoryFrequencyInKhz", "TemperatureCelsius" }, null, null, null, null)
        }));
  }
}
#endregion

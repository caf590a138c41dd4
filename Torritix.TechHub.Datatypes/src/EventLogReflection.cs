#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.TechHub.Datatypes {

  /// <summary>Holder for reflection information generated from EventLog.proto</summary>
  public static partial class EventLogReflection {

    #region Descriptor
    /// <summary>File descriptor for EventLog.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The first read of this getter triggers the static constructor if nothing else has touched
      // the class yet. After that, every read returns the same instance. If the constructor threw,
      // this read and every later one throw TypeInitializationException rather than returning
      // null.
      get { return descriptor; }
    }
    /// <summary>
    /// Set only by the static constructor and never written again in the code shown, so all callers
    /// share one descriptor. It is never null once the constructor has finished without throwing.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once per application domain, before the first access to any static
    /// member. Other threads wait until it finishes, so no lock is needed here. The order of steps
    /// matters: the bytes must exist before FromGeneratedCode can parse them. Reading the wrappers
    /// and timestamp Descriptor properties runs their own static setup first, so both dependencies
    /// are complete before this file's descriptor is built.
    /// </summary>
    static EventLogReflection() {
      // string.Concat joins the chunks into one Base64 text, and FromBase64String turns it into
      // the serialized file description. That description records message names, field numbers and
      // types, enums, and the imports. Splitting the text into chunks doesn't change the result,
      // but their order and every character do. A malformed chunk makes FromBase64String throw
      // FormatException, which callers see as TypeInitializationException. The names and field
      // order recorded here must stay in step with the C# classes and property lists passed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg5FdmVudExvZy5wcm90bxIWRGVsbC5UZWNoSHViLkRhdGF0eXBlcxoeZ29v",
            "Z2xlL3Byb3RvYnVmL3dyYXBwZXJzLnByb3RvGh9nb29nbGUvcHJvdG9idWYv",
            "dGltZXN0YW1wLnByb3RvIu8MChVBcHBsaWNhdGlvbkNyYXNoRXZlbnQSLQoJ",
            "RXZlbnRUaW1lGAEgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBI8",
            "CghTZXZlcml0eRgCIAEoDjIqLkRlbGwuVGVjaEh1Yi5EYXRhdHlwZXMuRXZl",
            "bnRTZXZlcml0eUxldmVsEjUKEE9yaWdpbmFsUmVjb3JkSWQYAyABKAsyGy5n",
            "b29nbGUucHJvdG9idWYuSW50NjRWYWx1ZRIqCgROYW1lGAQgASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjAKCkFwcFZlcnNpb24YBSABKAsy",
            "HC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSMAoMQXBwVGltZVN0YW1w",
            "GAYgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIwCgpNb2R1bGVO",
            "YW1lGAcgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjMKDU1v",
            "ZHVsZVZlcnNpb24YCCABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFs",
            "dWUSMwoPTW9kdWxlVGltZVN0YW1wGAkgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LlRpbWVzdGFtcBIzCg1FeGNlcHRpb25Db2RlGAogASgLMhwuZ29vZ2xlLnBy",
            "b3RvYnVmLlVJbnQzMlZhbHVlEjUKD0V4Y2VwdGlvblN0cmluZxgLIAEoCzIc",
            "Lmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIxCgtGYXVsdE9mZnNldBgM",
            "IAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIvCglQcm9jZXNz",
            "SWQYDSABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSOQoTRmF1",
            "bHRpbmdQcm9jZXNzTmFtZRgOIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJp",
            "bmdWYWx1ZRI8ChZGYXVsdGluZ1Byb2Nlc3NWZXJzaW9uGA8gASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEkAKGkZhdWx0aW5nUHJvY2Vzc0Rl",
            "c2NyaXB0aW9uGBAgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "EkAKGkZhdWx0aW5nUHJvY2Vzc1Byb2R1Y3ROYW1lGBEgASgLMhwuZ29vZ2xl",
            "LnByb3RvYnVmLlN0cmluZ1ZhbHVlEkMKHUZhdWx0aW5nUHJvY2Vzc1Byb2R1",
            "Y3RWZXJzaW9uGBIgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "EjgKEkZhdWx0aW5nTW9kdWxlTmFtZRgTIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZRI7ChVGYXVsdGluZ01vZHVsZVZlcnNpb24YFCABKAsy",
            "HC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSPwoZRmF1bHRpbmdNb2R1",
            "bGVEZXNjcmlwdGlvbhgVIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdW",
            "YWx1ZRI/ChlGYXVsdGluZ01vZHVsZVByb2R1Y3ROYW1lGBYgASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEkIKHEZhdWx0aW5nTW9kdWxlUHJv",
            "ZHVjdFZlcnNpb24YFyABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFs",
            "dWUSMAoKQmFzZTY0SWNvbhgYIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJp",
            "bmdWYWx1ZRIuCghSZXBvcnRJZBgZIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5T",
            "dHJpbmdWYWx1ZRIxCgtQYWNrYWdlTmFtZRgaIAEoCzIcLmdvb2dsZS5wcm90",
            "b2J1Zi5TdHJpbmdWYWx1ZRIyCgxQYWNrYWdlQXBwSWQYGyABKAsyHC5nb29n",
            "bGUucHJvdG9idWYuU3RyaW5nVmFsdWUSNwoSRXZlbnRUaW1lQmlhc0luTWlu",
            "GBwgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSNQoRQXBwU3Rh",
            "cnRUaW1lU3RhbXAYHSABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "IpkHChRBcHBsaWNhdGlvbkhhbmdFdmVudBItCglFdmVudFRpbWUYASABKAsy",
            "Gi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEjwKCFNldmVyaXR5GAIgASgO",
            "MiouRGVsbC5UZWNoSHViLkRhdGF0eXBlcy5FdmVudFNldmVyaXR5TGV2ZWwS",
            "NQoQT3JpZ2luYWxSZWNvcmRJZBgDIAEoCzIbLmdvb2dsZS5wcm90b2J1Zi5J",
            "bnQ2NFZhbHVlEioKBE5hbWUYBCABKAsyHC5nb29nbGUucHJvdG9idWYuU3Ry",
            "aW5nVmFsdWUSMAoKQXBwVmVyc2lvbhgFIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZRIvCglQcm9jZXNzSWQYBiABKAsyHC5nb29nbGUucHJv",
            "dG9idWYuU3RyaW5nVmFsdWUSLQoJU3RhcnRUaW1lGAcgASgLMhouZ29vZ2xl",
            "LnByb3RvYnVmLlRpbWVzdGFtcBI1Cg9UZXJtaW5hdGlvblRpbWUYCCABKAsy",
            "HC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSNQoPQXBwbGljYXRpb25Q",
            "YXRoGAkgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEi4KCFJl",
            "cG9ydElkGAogASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjkK",
            "E0ZhdWx0aW5nUGFja2FnZU5hbWUYCyABKAsyHC5nb29nbGUucHJvdG9idWYu",
            "U3RyaW5nVmFsdWUSPwoZRmF1bHRpbmdQYWNrYWdlUmVsYXRpdmVJZBgMIAEo",
            "CzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRI8ChZGYXVsdGluZ1By",
            "b2Nlc3NWZXJzaW9uGA0gASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1Zh",
            "bHVlEkAKGkZhdWx0aW5nUHJvY2Vzc0Rlc2NyaXB0aW9uGA4gASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEkAKGkZhdWx0aW5nUHJvY2Vzc1By",
            "b2R1Y3ROYW1lGA8gASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "EkMKHUZhdWx0aW5nUHJvY2Vzc1Byb2R1Y3RWZXJzaW9uGBAgASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlItwFChpEaWFnbm9zdGljUGVyZm9y",
            "bWFuY2VFdmVudBItCglFdmVudFRpbWUYASABKAsyGi5nb29nbGUucHJvdG9i",
            "dWYuVGltZXN0YW1wEjwKCFNldmVyaXR5GAIgASgOMiouRGVsbC5UZWNoSHVi",
            "LkRhdGF0eXBlcy5FdmVudFNldmVyaXR5TGV2ZWwSNQoQT3JpZ2luYWxSZWNv",
            "cmRJZBgDIAEoCzIbLmdvb2dsZS5wcm90b2J1Zi5JbnQ2NFZhbHVlEiwKB0V2",
            "ZW50SUQYBCABKAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRI2ChBF",
            "dmVudERlc2NyaXB0aW9uGAUgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmlu",
            "Z1ZhbHVlEi0KCVN0YXJ0VGltZRgGIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5U",
            "aW1lc3RhbXASNQoPRGlhZ25vc3RpY3NOYW1lGAcgASgLMhwuZ29vZ2xlLnBy",
            "b3RvYnVmLlN0cmluZ1ZhbHVlEj0KF0RpYWdub3N0aWNzRnJpZW5kbHlOYW1l",
            "GAggASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjgKEkRpYWdu",
            "b3N0aWNzVmVyc2lvbhgJIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdW",
            "YWx1ZRIzCg1Ub3RhbFRpbWVJbk1zGAogASgLMhwuZ29vZ2xlLnByb3RvYnVm",
            "LlVJbnQ2NFZhbHVlEjIKDER1cmF0aW9uSW5NcxgLIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5VSW50NjRWYWx1ZRIxCg1Jc0RlZ3JhZGF0aW9uGAwgASgLMhou",
            "Z29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRI5ChNEZWdyYWRhdGlvblRpbWVJ",
            "bk1zGA0gASgLMhwuZ29vZ2xlLnByb3RvYnVmLlVJbnQ2NFZhbHVlIp0LChdV",
            "bmV4cGVjdGVkU2h1dGRvd25FdmVudBItCglFdmVudFRpbWUYASABKAsyGi5n",
            "b29nbGUucHJvdG9idWYuVGltZXN0YW1wEjwKCFNldmVyaXR5GAIgASgOMiou",
            "RGVsbC5UZWNoSHViLkRhdGF0eXBlcy5FdmVudFNldmVyaXR5TGV2ZWwSNQoQ",
            "T3JpZ2luYWxSZWNvcmRJZBgDIAEoCzIbLmdvb2dsZS5wcm90b2J1Zi5JbnQ2",
            "NFZhbHVlEjIKDEJ1Z2NoZWNrQ29kZRgEIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5VSW50MzJWYWx1ZRI4ChJCdWdjaGVja0NvZGVTdHJpbmcYBSABKAsyHC5n",
            "b29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSOAoSQnVnY2hlY2tQYXJhbWV0",
            "ZXIxGAYgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjgKEkJ1",
            "Z2NoZWNrUGFyYW1ldGVyMhgHIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJp",
            "bmdWYWx1ZRI4ChJCdWdjaGVja1BhcmFtZXRlcjMYCCABKAsyHC5nb29nbGUu",
            "cHJvdG9idWYuU3RyaW5nVmFsdWUSOAoSQnVnY2hlY2tQYXJhbWV0ZXI0GAkg",
            "ASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjUKD1NsZWVwSW5Q",
            "cm9ncmVzcxgKIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5VSW50MzJWYWx1ZRI4",
            "ChRQb3dlckJ1dHRvblRpbWVzdGFtcBgLIAEoCzIaLmdvb2dsZS5wcm90b2J1",
            "Zi5UaW1lc3RhbXASMwoNQm9vdEFwcFN0YXR1cxgMIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5VSW50MzJWYWx1ZRIwCgpDaGVja3BvaW50GA0gASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlVJbnQzMlZhbHVlEj4KGkNvbm5lY3RlZFN0YW5kYnlJ",
            "blByb2dyZXNzGA4gASgLMhouZ29vZ2xlLnByb3RvYnVmLkJvb2xWYWx1ZRJA",
            "ChpTeXN0ZW1TbGVlcFRyYW5zaXRpb25zVG9PbhgPIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5VSW50MzJWYWx1ZRI/ChlDc0VudHJ5U2NlbmFyaW9JbnN0YW5j",
            "ZUlkGBAgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlVJbnQzMlZhbHVlEjcKE0J1",
            "Z0NoZWNrSW5mb0Zyb21FZmkYESABKAsyGi5nb29nbGUucHJvdG9idWYuQm9v",
            "bFZhbHVlEjYKEENoZWNrcG9pbnRTdGF0dXMYEiABKAsyHC5nb29nbGUucHJv",
            "dG9idWYuVUludDMyVmFsdWUSNwoSRXZlbnRUaW1lQmlhc0luTWluGBMgASgL",
            "MhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSOQoTQm9vdEFwcFN0YXR1",
            "c1N0cmluZxgUIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRJc",
            "ChZVbmV4cGVjdGVkU2h1dGRvd25UeXBlGBUgASgOMjwuRGVsbC5UZWNoSHVi",
            "LkRhdGF0eXBlcy5VbmV4cGVjdGVkU2h1dGRvd25FdmVudC5TaHV0ZG93blR5",
            "cGUSKgoETmFtZRgWIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1",
            "ZRIxCgtEZXNjcmlwdGlvbhgXIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJp",
            "bmdWYWx1ZSJLCgxTaHV0ZG93blR5cGUSCwoHVW5rbm93bhAAEgwKCEJ1Z2No",
            "ZWNrEAESDQoJSGFyZFJlc2V0EAISEQoNUmFuZG9tUmVzdGFydBADIpsCChBX",
            "aUZpQ29ubmVjdEV2ZW50Ei0KCUV2ZW50VGltZRgBIAEoCzIaLmdvb2dsZS5w",
            "cm90b2J1Zi5UaW1lc3RhbXASPAoIU2V2ZXJpdHkYAiABKA4yKi5EZWxsLlRl",
            "Y2hIdWIuRGF0YXR5cGVzLkV2ZW50U2V2ZXJpdHlMZXZlbBI1ChBPcmlnaW5h",
            "bFJlY29yZElkGAMgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDY0VmFsdWUS",
            "KgoEU3NpZBgEIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRI3",
            "ChJFdmVudFRpbWVCaWFzSW5NaW4YBSABKAsyGy5nb29nbGUucHJvdG9idWYu",
            "SW50MzJWYWx1ZSLNAgoVV2lyZWxlc3NTZWN1cml0eUV2ZW50Ei0KCUV2ZW50",
            "VGltZRgBIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASPAoIU2V2",
            "ZXJpdHkYAiABKA4yKi5EZWxsLlRlY2hIdWIuRGF0YXR5cGVzLkV2ZW50U2V2",
            "ZXJpdHlMZXZlbBI1ChBPcmlnaW5hbFJlY29yZElkGAMgASgLMhsuZ29vZ2xl",
            "LnByb3RvYnVmLkludDY0VmFsdWUSKgoEU3NpZBgEIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5TdHJpbmdWYWx1ZRIrCgVCc3NpZBgFIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5TdHJpbmdWYWx1ZRI3ChJFdmVudFRpbWVCaWFzSW5NaW4YBiAB",
            "KAsyGy5nb29nbGUucHJvdG9idWYuSW50MzJWYWx1ZSKvCQoJQnNvZEV2ZW50",
            "EjAKDEJ1Z0NoZWNrVGltZRgBIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1l",
            "c3RhbXASPAoIU2V2ZXJpdHkYAiABKA4yKi5EZWxsLlRlY2hIdWIuRGF0YXR5",
            "cGVzLkV2ZW50U2V2ZXJpdHlMZXZlbBI1ChBPcmlnaW5hbFJlY29yZElkGAMg",
            "ASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDY0VmFsdWUSMgoMQnVnQ2hlY2tD",
            "b2RlGAQgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlVJbnQzMlZhbHVlEjkKE0J1",
            "Z0NoZWNrRGVzY3JpcHRpb24YBSABKAsyHC5nb29nbGUucHJvdG9idWYuU3Ry",
            "aW5nVmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTEYBiABKAsyHC5nb29nbGUucHJv",
            "dG9idWYuVUludDY0VmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTIYByABKAsyHC5n",
            "b29nbGUucHJvdG9idWYuVUludDY0VmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTMY",
            "CCABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDY0VmFsdWUSNAoOQnVnQ2hl",
            "Y2tQYXJhbTQYCSABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDY0VmFsdWUS",
            "FQoNQnVnQ2hlY2tTdGFjaxgKIAMoCRJCChxCdWdDaGVja1RvcERyaXZlclNl",
            "cnZpY2VOYW1lGAsgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "EkMKHUJ1Z0NoZWNrVG9wRHJpdmVyRnJpZW5kbHlOYW1lGAwgASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEj4KGEJ1Z0NoZWNrVG9wRHJpdmVy",
            "VmVyc2lvbhgNIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRJA",
            "ChpCdWdDaGVja1RvcERyaXZlckltYWdlUGF0aBgOIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5TdHJpbmdWYWx1ZRI2ChBCdWdDaGVja1JlcG9ydElEGA8gASgL",
            "MhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjIKDER1bXBGaWxlUGF0",
            "aBgQIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRI/ChlCdWdD",
            "aGVja1RvcERyaXZlckNoZWNrc3VtGBEgASgLMhwuZ29vZ2xlLnByb3RvYnVm",
            "LlN0cmluZ1ZhbHVlEjQKDkJ1Z0NoZWNrU3RyaW5nGBIgASgLMhwuZ29vZ2xl",
            "LnByb3RvYnVmLlN0cmluZ1ZhbHVlEjUKC0ZhdWx0QnVja2V0GBMgASgLMhwu",
            "Z29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlQgIYARI2CgxIYXNoZWRCdWNr",
            "ZXQYFCABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWVCAhgBEkAK",
            "Gktlcm5lbE1vZGVDcmFzaER1bXBTZXR0aW5nGBUgASgLMhwuZ29vZ2xlLnBy",
            "b3RvYnVmLlN0cmluZ1ZhbHVlIuIKCgxXRVJCc29kRXZlbnQSLQoJRXZlbnRU",
            "aW1lGAEgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBI8CghTZXZl",
            "cml0eRgCIAEoDjIqLkRlbGwuVGVjaEh1Yi5EYXRhdHlwZXMuRXZlbnRTZXZl",
            "cml0eUxldmVsEjUKEE9yaWdpbmFsUmVjb3JkSWQYAyABKAsyGy5nb29nbGUu",
            "cHJvdG9idWYuSW50NjRWYWx1ZRIxCgtGYXVsdEJ1Y2tldBgEIAEoCzIcLmdv",
            "b2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIwCgpCdWNrZXRUeXBlGAUgASgL",
            "MhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEi8KCUV2ZW50TmFtZRgG",
            "IAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIuCghSZXNwb25z",
            "ZRgHIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIrCgVDYWJJ",
            "ZBgIIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRIyCgxCdWdD",
            "aGVja0NvZGUYCSABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUS",
            "NAoOQnVnQ2hlY2tQYXJhbTEYCiABKAsyHC5nb29nbGUucHJvdG9idWYuU3Ry",
            "aW5nVmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTIYCyABKAsyHC5nb29nbGUucHJv",
            "dG9idWYuU3RyaW5nVmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTMYDCABKAsyHC5n",
            "b29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTQY",
            "DSABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSLwoJT1NWZXJz",
            "aW9uGA4gASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjEKC1Nl",
            "cnZpY2VQYWNrGA8gASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "Ei0KB1Byb2R1Y3QYECABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFs",
            "dWUSKAoCUDkYESABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUS",
            "KQoDUDEwGBIgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEhUK",
            "DUF0dGFjaGVkRmlsZXMYEyADKAkSOwoVQXR0YWNoZWRGaWxlc0xvY2F0aW9u",
            "GBQgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjQKDkFuYWx5",
            "c2lzU3ltYm9sGBUgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
            "EjsKFVJlY2hlY2tpbmdGb3JTb2x1dGlvbhgWIAEoCzIcLmdvb2dsZS5wcm90",
            "b2J1Zi5TdHJpbmdWYWx1ZRIuCghSZXBvcnRJZBgXIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5TdHJpbmdWYWx1ZRIyCgxSZXBvcnRTdGF0dXMYGCABKAsyHC5n",
            "b29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSMgoMSGFzaGVkQnVja2V0GBkg",
            "ASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEi0KB0NhYkd1aWQY",
            "GiABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSOQoTQnVnQ2hl",
            "Y2tEZXNjcmlwdGlvbhgbIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdW",
            "YWx1ZSKeAQoKT3NCb290SW5mbxIxCg1MYXN0U3RhcnRUaW1lGAEgASgLMhou",
            "Z29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIqCgROYW1lGAIgASgLMhwuZ29v",
            "Z2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjEKC0Rlc2NyaXB0aW9uGAMgASgL",
            "MhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlIuEBChVPc1Jlc3RhcnRT",
            "aHV0ZG93bkluZm8SMwoPTGFzdFJlc3RhcnRUaW1lGAEgASgLMhouZ29vZ2xl",
            "LnByb3RvYnVmLlRpbWVzdGFtcBI0ChBMYXN0U2h1dGRvd25UaW1lGAIgASgL",
            "MhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIqCgROYW1lGAMgASgLMhwu",
            "Z29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlEjEKC0Rlc2NyaXB0aW9uGAQg",
            "ASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlIpwFCg1Cc29kRXZl",
            "bnRMaXN0Ei0KCUV2ZW50VGltZRgBIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5U",
            "aW1lc3RhbXASPAoIU2V2ZXJpdHkYAiABKA4yKi5EZWxsLlRlY2hIdWIuRGF0",
            "YXR5cGVzLkV2ZW50U2V2ZXJpdHlMZXZlbBI1ChBPcmlnaW5hbFJlY29yZElk",
            "GAMgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDY0VmFsdWUSMgoMQnVnQ2hl",
            "Y2tDb2RlGAQgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlVJbnQzMlZhbHVlEjkK",
            "E0J1Z0NoZWNrRGVzY3JpcHRpb24YBSABKAsyHC5nb29nbGUucHJvdG9idWYu",
            "U3RyaW5nVmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTEYBiABKAsyHC5nb29nbGUu",
            "cHJvdG9idWYuVUludDY0VmFsdWUSNAoOQnVnQ2hlY2tQYXJhbTIYByABKAsy",
            "HC5nb29nbGUucHJvdG9idWYuVUludDY0VmFsdWUSNAoOQnVnQ2hlY2tQYXJh",
            "bTMYCCABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDY0VmFsdWUSNAoOQnVn",
            "Q2hlY2tQYXJhbTQYCSABKAsyHC5nb29nbGUucHJvdG9idWYuVUludDY0VmFs",
            "dWUSNgoQQnVnQ2hlY2tSZXBvcnRJRBgPIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZRIyCgxEdW1wRmlsZVBhdGgYECABKAsyHC5nb29nbGUu",
            "cHJvdG9idWYuU3RyaW5nVmFsdWUSNAoOQnVnQ2hlY2tTdHJpbmcYEiABKAsy",
            "HC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUqaQoSRXZlbnRTZXZlcml0",
            "eUxldmVsEg0KCUxvZ0Fsd2F5cxAAEgwKCENyaXRpY2FsEAESCQoFRXJyb3IQ",
            "AhILCgdXYXJuaW5nEAMSEQoNSW5mb3JtYXRpb25hbBAEEgsKB1ZlcmJvc2UQ",
            "BWIGcHJvdG8z"));
      // The dependency array's count and names are checked against the imports recorded in the
      // bytes, and a mismatch throws. The top-level type info lists EventSeverityLevel as the
      // file's enum, null for extensions, then eleven message entries that pair by position with
      // the messages in the bytes. Within an entry, each property name binds the field at the same
      // index. For example, the WiFiConnectEvent entry's fourth name, "Ssid", binds the fourth
      // field to the Ssid property. Only UnexpectedShutdownEvent fills the nested-enum slot, with
      // its ShutdownType; every other slot shown is null.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Torritix.TechHub.Datatypes.EventSeverityLevel), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.ApplicationCrashEvent), global::Torritix.TechHub.Datatypes.ApplicationCrashEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "Name", "AppVersion", "AppTimeStamp", "ModuleName", "ModuleVersion", "ModuleTimeStamp", "ExceptionCode", "ExceptionString", "FaultOffset", "ProcessId", "FaultingProcessName", "FaultingProcessVersion", "FaultingProcessDescription", "FaultingProcessProductName", "FaultingProcessProductVersion", "FaultingModuleName", "FaultingModuleVersion", "FaultingModuleDescription", "FaultingModuleProductName", "FaultingModuleProductVersion", "Base64Icon", "ReportId", "PackageName", "PackageAppId", "EventTimeBiasInMin", "AppStartTimeStamp" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.ApplicationHangEvent), global::Torritix.TechHub.Datatypes.ApplicationHangEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "Name", "AppVersion", "ProcessId", "StartTime", "TerminationTime", "ApplicationPath", "ReportId", "FaultingPackageName", "FaultingPackageRelativeId", "FaultingProcessVersion", "FaultingProcessDescription", "FaultingProcessProductName", "FaultingProcessProductVersion" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.DiagnosticPerformanceEvent), global::Torritix.TechHub.Datatypes.DiagnosticPerformanceEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "EventID", "EventDescription", "StartTime", "DiagnosticsName", "DiagnosticsFriendlyName", "DiagnosticsVersion", "TotalTimeInMs", "DurationInMs", "IsDegradation", "DegradationTimeInMs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.UnexpectedShutdownEvent), global::Torritix.TechHub.Datatypes.UnexpectedShutdownEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "BugcheckCode", "BugcheckCodeString", "BugcheckParameter1", "BugcheckParameter2", "BugcheckParameter3", "BugcheckParameter4", "SleepInProgress", "PowerButtonTimestamp", "BootAppStatus", "Checkpoint", "ConnectedStandbyInProgress", "SystemSleepTransitionsToOn", "CsEntryScenarioInstanceId", "BugCheckInfoFromEfi", "CheckpointStatus", "EventTimeBiasInMin", "BootAppStatusString", "UnexpectedShutdownType", "Name", "Description" }, null, new[]{ typeof(global::Torritix.TechHub.Datatypes.UnexpectedShutdownEvent.Types.ShutdownType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.WiFiConnectEvent), global::Torritix.TechHub.Datatypes.WiFiConnectEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "Ssid", "EventTimeBiasInMin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.WirelessSecurityEvent), global::Torritix.TechHub.Datatypes.WirelessSecurityEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "Ssid", "Bssid", "EventTimeBiasInMin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BsodEvent), global::Torritix.TechHub.Datatypes.BsodEvent.Parser, new[]{ "BugCheckTime", "Severity", "OriginalRecordId", "BugCheckCode", "BugCheckDescription", "BugCheckParam1", "BugCheckParam2", "BugCheckParam3", "BugCheckParam4", "BugCheckStack", "BugCheckTopDriverServiceName", "BugCheckTopDriverFriendlyName", "BugCheckTopDriverVersion", "BugCheckTopDriverImagePath", "BugCheckReportID", "DumpFilePath", "BugCheckTopDriverChecksum", "BugCheckString", "FaultBucket", "HashedBucket", "KernelModeCrashDumpSetting" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.WERBsodEvent), global::Torritix.TechHub.Datatypes.WERBsodEvent.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "FaultBucket", "BucketType", "EventName", "Response", "CabId", "BugCheckCode", "BugCheckParam1", "BugCheckParam2", "BugCheckParam3", "BugCheckParam4", "OSVersion", "ServicePack", "Product", "P9", "P10", "AttachedFiles", "AttachedFilesLocation", "AnalysisSymbol", "RecheckingForSolution", "ReportId", "ReportStatus", "HashedBucket", "CabGuid", "BugCheckDescription" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.OsBootInfo), global::Torritix.TechHub.Datatypes.OsBootInfo.Parser, new[]{ "LastStartTime", "Name", "Description" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.OsRestartShutdownInfo), global::Torritix.TechHub.Datatypes.OsRestartShutdownInfo.Parser, new[]{ "LastRestartTime", "LastShutdownTime", "Name", "Description" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Torritix.TechHub.Datatypes.BsodEventList), global::Torritix.TechHub.Datatypes.BsodEventList.Parser, new[]{ "EventTime", "Severity", "OriginalRecordId", "BugCheckCode", "BugCheckDescription", "BugCheckParam1", "BugCheckParam2", "BugCheckParam3", "BugCheckParam4", "BugCheckReportID", "DumpFilePath", "BugCheckString" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code

/*
 * Holds one endpoint's voice-signature record in a layout that can be marshaled to and from native
 * memory as Unicode text. Its four strings are stored inline as fixed buffers and exposed
 * read-only, and formatting the struct as text gives the endpoint long name.
 */
using NextGenDemoCommon;
using System.Runtime.InteropServices;

namespace NextGenCommon
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VoiceSignatureInfoData
    {
        /// <summary>
        /// Each string is a 260-character inline buffer, so after marshaling at most 259 characters
        /// survive because one slot holds the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _endpointShortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _endpointLongName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _endpointIdString;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _signatureDate;

        public string EndpointShortName => _endpointShortName;
        public string EndpointLongName => _endpointLongName;
        public string EndpointId => _endpointIdString;
        public string SignatureDate => _signatureDate;
        public DeviceConnectionState EndpointConnectionState { get; }
        public DeviceConnectionType EndpointConnectionType { get; }
        public VoiceSignatureState VoiceSignatureStatus { get; }

        public override string ToString()
        {
            // Returns null for a default value, since no string has been filled.
            return _endpointLongName;
        }
    }
}

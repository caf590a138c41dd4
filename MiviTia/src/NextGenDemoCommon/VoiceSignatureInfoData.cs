/*
 * Holds one endpoint's voice-signature record with sequential Unicode layout for native
 * marshaling. Its strings are read-only, and its text form is the endpoint long name.
 */
using System.Runtime.InteropServices;

namespace NextGenDemoCommon
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VoiceSignatureInfoData
    {
        /// <summary>
        /// The buffer is 260 characters wide, so marshaling keeps at most 259 characters and
        /// reserves the last slot for the terminator.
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
            // Yields null when the struct was never filled.
            return _endpointLongName;
        }
    }
}

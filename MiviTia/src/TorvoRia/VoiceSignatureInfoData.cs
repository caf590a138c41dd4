/*
 * Unicode, sequentially laid out record for one endpoint's voice signature that can be marshaled
 * to native memory. Its four strings and its connection state and type can be set, while
 * VoiceSignatureStatus is read-only, and its text form is the long name.
 */
using System.Runtime.InteropServices;

namespace TorvoRia
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VoiceSignatureInfoData
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _endpointShortName;
        /// <summary>
        /// Because this is a struct, a setter changes only the copy it is called on, so a value
        /// read from a collection must be written back. A string longer than 259 characters is cut
        /// when it is marshaled.
        /// </summary>
        public string EndpointShortName { get => _endpointShortName; set => _endpointShortName = value; }

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _endpointLongName;
        public string EndpointLongName { get => _endpointLongName; set => _endpointLongName = value; }

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _endpointIdString;
        public string EndpointId { get => _endpointIdString; set => _endpointIdString = value; }

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        string _signatureDate;
        public string SignatureDate { get => _signatureDate; set => _signatureDate = value; }

        public DeviceConnectionState EndpointConnectionState { get; set; }

        public DeviceConnectionType EndpointConnectionType { get; set; }

        public VoiceSignatureState VoiceSignatureStatus { get; }

        public override string ToString()
        {
            return _endpointLongName;
        }
    }
}

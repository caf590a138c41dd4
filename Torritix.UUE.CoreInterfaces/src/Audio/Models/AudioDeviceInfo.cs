/*
 * Holds one audio endpoint's short and long names, id, connection state and type, signature date
 * and voice-signature status as a struct with sequential Unicode layout, so it can be marshaled to
 * and from native code by value. The string values sit in explicit fields, which lets each field
 * carry its own MarshalAs attribute behind a plain property.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Torritix.UUE.CoreInterfaces.Audio.Models;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
[ExcludeFromCodeCoverage]
public struct AudioDeviceInfo
{
	/// <summary>
	/// Each string is marshaled as an inline buffer of 260 UTF-16 characters, so a longer value
	/// does not fit in full. Fields are laid out in declaration order, so reordering any of them
	/// changes the native layout.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	private string _endpointShortName;
	public string EndpointShortName
	{
		get
		{
			return this._endpointShortName;
		}
		set
		{
			this._endpointShortName = value;
		}
	}

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	private string _endpointLongName;
    public string EndpointLongName
    {
        get
        {
            return this._endpointLongName;
        }
        set
        {
            this._endpointLongName = value;
        }
    }

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    private string _endpointIdString;
    public string EndpointId
    {
        get
        {
            return this._endpointIdString;
        }
        set
        {
            this._endpointIdString = value;
        }
    }

	/// <summary>
	/// The hidden backing fields of these auto-properties take part in the sequential layout too,
	/// at this position.
	/// </summary>
	public AudioDeviceConnectionState EndpointConnectionState { get; set; }

	public AudioDeviceConnectionType EndpointConnectionType { get; set; }

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	private string _signatureDate;
    public string SignatureDate {
        get
        {
            return this._signatureDate;
        }
        set
        {
            this._signatureDate = value;
        }
    }

	public AudioVoiceSignatureState VoiceSignatureStatus { get; set; }
}

using System;
using System.Linq;
using System.Text;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Reads the fields of a 128-byte EDID base block (VESA E-EDID 1.3/1.4) that the monitor info retriever reports.
/// </summary>
public class EdidParser
{
    // The maker's PnP manufacturer id (three letters, EDID bytes 8-9).
    private const string TorritixManufacturerId = "TRX";

    private readonly byte[] _edid;

    public EdidParser(byte[] edid)
    {
        if (edid == null || edid.Length < 128)
        {
            throw new ArgumentException("An EDID base block is 128 bytes long.", nameof(edid));
        }
        _edid = edid;
    }

    public string ManufacturerId => new(new[] { 10, 5, 0 }.Select(shift => (char)('A' - 1 + (((_edid[8] << 8 | _edid[9]) >> shift) & 0x1F))).ToArray());

    public bool TorritixMonitor => ManufacturerId == TorritixManufacturerId;

    public Version EdidVersion => new(_edid[0x12], _edid[0x13]);

    public bool IsDigital => (_edid[0x14] & 0x80) != 0;

    /// <summary>EDID 1.4 digital interface standard (bits 3-0 of the video input byte); null for analog or older EDIDs.</summary>
    public ulong? DviStandardSupportCode => IsDigital && EdidVersion >= new Version(1, 4) ? (ulong)(_edid[0x14] & 0x0F) : null;

    /// <summary>EDID 1.4 color bit depth (bits 6-4 of the video input byte); null for analog or older EDIDs.</summary>
    public ulong? ColorBitDepthCode => IsDigital && EdidVersion >= new Version(1, 4) ? (ulong)((_edid[0x14] >> 4) & 0x07) : null;

    /// <summary>Display color type (analog) or color encoding format (digital): bits 4-3 of the feature byte.</summary>
    public ulong ColorEncodingFormatCode => (ulong)((_edid[0x18] >> 3) & 0x03);

    public double GammaValue => _edid[0x17] == 0xFF ? 0 : (_edid[0x17] + 100) / 100.0;

    public bool IsStandbyModeSupported => (_edid[0x18] & 0x80) != 0;

    public bool IsSuspendModeSupported => (_edid[0x18] & 0x40) != 0;

    public bool IsActiveOffSupported => (_edid[0x18] & 0x20) != 0;

    public bool IsStandardSRgbColorSpace => (_edid[0x18] & 0x04) != 0;

    public bool IsPreferredTimingModeIncludesNativeInformation => (_edid[0x18] & 0x02) != 0;

    public bool IsDisplayContinuousFrequency => (_edid[0x18] & 0x01) != 0;

    /// <summary>Image size from the preferred detailed timing, else the screen size in centimetres.</summary>
    public uint WidthInMillimeters => IsDetailedTiming(0x36) && (_edid[0x42] | (_edid[0x44] & 0xF0) << 4) != 0 ? (uint)(_edid[0x42] | (_edid[0x44] & 0xF0) << 4) : _edid[0x15] * 10u;

    public uint HeightInMillimeters => IsDetailedTiming(0x36) && (_edid[0x43] | (_edid[0x44] & 0x0F) << 8) != 0 ? (uint)(_edid[0x43] | (_edid[0x44] & 0x0F) << 8) : _edid[0x16] * 10u;

    public double DiagonalInInches => Math.Round(Math.Sqrt(WidthInMillimeters * (double)WidthInMillimeters + HeightInMillimeters * (double)HeightInMillimeters) / 25.4, 1);

    /// <summary>Week of manufacture; 0 when unspecified, 0xFF when the year is the model year.</summary>
    public uint ManufactureWeek => _edid[0x10];

    public uint ManufactureYear => _edid[0x11] + 1990u;

    public string ManufacturedWeekYear => $"{ManufactureWeek}/{ManufactureYear}";

    public string PreferredHorizontalVerticalPixels => IsDetailedTiming(0x36)
        ? $"{_edid[0x38] | (_edid[0x3A] & 0xF0) << 4}x{_edid[0x3B] | (_edid[0x3D] & 0xF0) << 4}"
        : string.Empty;

    /// <summary>The display product name descriptor (tag 0xFC).</summary>
    public string ModelName => DescriptorText(0xFC) ?? string.Empty;

    /// <summary>The display serial number descriptor (tag 0xFF), else the numeric serial of bytes 12-15.</summary>
    public string Serial => DescriptorText(0xFF) ?? BitConverter.ToUInt32(_edid, 0x0C).ToString();

    /// <summary>True when the serial number descriptor holds a text serial (the service tag).</summary>
    public bool HasServiceTag => !string.IsNullOrEmpty(DescriptorText(0xFF));

    /// <summary>The manufacturer-specific display descriptor (tags 0x00-0x0F) as hex, empty when there is none.</summary>
    public string VendorData
    {
        get
        {
            int offset = DescriptorOffsets.FirstOrDefault(o => !IsDetailedTiming(o) && _edid[o + 3] <= 0x0F);
            return offset == 0 ? string.Empty : Convert.ToHexString(_edid, offset + 5, 13);
        }
    }

    private static readonly int[] DescriptorOffsets = { 0x36, 0x48, 0x5A, 0x6C };

    private bool IsDetailedTiming(int offset) => _edid[offset] != 0 || _edid[offset + 1] != 0;

    private string DescriptorText(byte tag)
    {
        foreach (int offset in DescriptorOffsets)
        {
            if (!IsDetailedTiming(offset) && _edid[offset + 3] == tag)
            {
                return Encoding.ASCII.GetString(_edid, offset + 5, 13).Split('\n')[0].Trim();
            }
        }
        return null;
    }
}

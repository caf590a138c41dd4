using System;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.RENLABEX.PrivacyPlugin;

/// <summary>How a PII value is transformed before it leaves the machine.</summary>
public enum PIITransformationType
{
    /// <summary>A keyed hash that cannot be turned back into the value.</summary>
    OneWay
}

/// <summary>
/// PII transformations keyed by the product they run for (company and service name), so the same value
/// hashes alike within one product and differently across products.
/// </summary>
public class PIITransformations
{
    private readonly byte[] _key;

    private PIITransformations(byte[] key)
    {
        _key = key;
    }

    /// <summary>Creates the transformations; <paramref name="keyed"/> false hashes without the product key.</summary>
    public static PIITransformations InitInstance(bool keyed, string companyName, string serviceName)
        => new(keyed ? Encoding.UTF8.GetBytes($"{companyName}\\{serviceName}") : Array.Empty<byte>());

    /// <summary>Returns the transformed value as lowercase hex, or an empty string for an empty value.</summary>
    public string ApplyTransformation(PIITransformationType type, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return type switch
        {
            PIITransformationType.OneWay => Convert.ToHexStringLower(HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(value))),
            _ => string.Empty
        };
    }
}

/// <summary>Name-based (version 5, SHA-1) GUIDs as RFC 4122 defines them.</summary>
public static class DeterministicGuid
{
    public static Guid Create(Guid namespaceId, string name)
    {
        byte[] namespaceBytes = namespaceId.ToByteArray(bigEndian: true);
        byte[] nameBytes = Encoding.UTF8.GetBytes(name);
        byte[] input = new byte[namespaceBytes.Length + nameBytes.Length];
        namespaceBytes.CopyTo(input, 0);
        nameBytes.CopyTo(input, namespaceBytes.Length);

        byte[] hash = SHA1.HashData(input);
        byte[] guid = hash[..16];
        guid[6] = (byte)((guid[6] & 0x0F) | 0x50);
        guid[8] = (byte)((guid[8] & 0x3F) | 0x80);
        return new Guid(guid, bigEndian: true);
    }
}

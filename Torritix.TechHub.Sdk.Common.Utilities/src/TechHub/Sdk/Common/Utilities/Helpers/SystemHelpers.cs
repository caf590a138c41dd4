using System.Diagnostics;
using System.Management;
using Microsoft.Win32;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Registry reads by full key name (HKEY_LOCAL_MACHINE\...).
/// </summary>
public static class RegistryHelper
{
    /// <summary>Opens the key named by its full path for reading; null when it does not exist.</summary>
    public static RegistryKey? OpenRegistryKeyFromFullName(string fullName)
    {
        var separator = fullName.IndexOf('\\');
        var hive = separator < 0 ? fullName : fullName[..separator];
        var path = separator < 0 ? string.Empty : fullName[(separator + 1)..];
        var root = hive.ToUpperInvariant() switch
        {
            "HKEY_LOCAL_MACHINE" or "HKLM" => Registry.LocalMachine,
            "HKEY_CURRENT_USER" or "HKCU" => Registry.CurrentUser,
            "HKEY_USERS" or "HKU" => Registry.Users,
            "HKEY_CLASSES_ROOT" or "HKCR" => Registry.ClassesRoot,
            "HKEY_CURRENT_CONFIG" => Registry.CurrentConfig,
            // A path with no hive (SYSTEM\CurrentControlSet\...) names a key under HKEY_LOCAL_MACHINE.
            _ => null
        };
        if (root == null)
        {
            return Registry.LocalMachine.OpenSubKey(fullName);
        }
        return path.Length == 0 ? root : root.OpenSubKey(path);
    }

    /// <summary>The value as a string, or <paramref name="defaultValue"/> when the key or value is missing.</summary>
    public static string GetRegKeyString(RegistryKey? key, string valueName, string defaultValue)
        => key?.GetValue(valueName)?.ToString() ?? defaultValue;

    /// <summary>The value of the key named by its full path as a string, or <paramref name="defaultValue"/>.</summary>
    public static string GetRegKeyString(string keyFullName, string valueName, string defaultValue)
    {
        using var key = OpenRegistryKeyFromFullName(keyFullName);
        return GetRegKeyString(key, valueName, defaultValue);
    }

    /// <summary>The value as an int, or <paramref name="defaultValue"/> when the key or value is missing or not a number.</summary>
    public static int GetRegKeyInt(RegistryKey? key, string valueName, int defaultValue)
        => int.TryParse(key?.GetValue(valueName)?.ToString(), out var value) ? value : defaultValue;

    /// <summary>The value of the key named by its full path as an int, or <paramref name="defaultValue"/>.</summary>
    public static int GetRegKeyInt(string keyFullName, string valueName, int defaultValue)
    {
        using var key = OpenRegistryKeyFromFullName(keyFullName);
        return GetRegKeyInt(key, valueName, defaultValue);
    }
}

/// <summary>
/// WMI queries about system drivers.
/// </summary>
public static class WmiQueryHelper
{
    /// <summary>The path of the driver of the given service (Win32_SystemDriver.PathName); empty when none.</summary>
    public static string QuerySystemDriverProperty(string serviceName)
    {
        using var searcher = new ManagementObjectSearcher(@"root\cimv2",
            $"SELECT PathName FROM Win32_SystemDriver WHERE Name = '{serviceName.Replace("'", "\\'")}'");
        using var results = searcher.Get();
        return results.Cast<ManagementObject>().Select(o => o["PathName"] as string).FirstOrDefault() ?? string.Empty;
    }
}

/// <summary>
/// Version resources of files.
/// </summary>
public static class FileVersionInfoHelper
{
    /// <summary>The file's product version, or the reason it could not be read.</summary>
    public static (string? ProductVersion, string? ErrorMessage) GetProductVersion(string? path)
    {
        try
        {
            return (FileVersionInfo.GetVersionInfo(path!).ProductVersion, null);
        }
        catch (Exception e)
        {
            return (null, $"Cannot read the version of {path}: {e.Message}");
        }
    }
}

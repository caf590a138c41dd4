using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;

namespace Torritix.D3.Core.Helpers
{
    public interface IRegistryHelper
    {
        DateTime GetOobeCompleteDateInUtc();
        T GetSetting<T>(string name, T defaultValue);
        void SaveSetting(string name, object value);
        void SaveSetting<T>(string name, T value);
        void DeleteSetting(string name);
        bool SettingExists(string name);
    }

    /// <summary>The D3 settings under HKLM\SOFTWARE\Torritix\D3; without a registry (not Windows) they read as their defaults and are not kept.</summary>
    public class RegistryHelper : IRegistryHelper
    {
        const string SettingsKey = @"SOFTWARE\" + Constants.File.ManufacturerName + @"\" + Constants.File.AppName;

        public DateTime GetOobeCompleteDateInUtc() =>
            DateTime.TryParse(GetSetting<string>(RegistrySettings.OobeCompleteDate, null), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : DateTime.MinValue;

        public T GetSetting<T>(string name, T defaultValue)
        {
            using var key = Registry.LocalMachine?.OpenSubKey(SettingsKey);
            var value = key?.GetValue(name);
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SaveSetting(string name, object value)
        {
            using var key = Registry.LocalMachine?.CreateSubKey(SettingsKey);
            key?.SetValue(name, value);
        }

        public void SaveSetting<T>(string name, T value) => SaveSetting(name, (object)value);

        public bool SettingExists(string name)
        {
            using var key = Registry.LocalMachine?.OpenSubKey(SettingsKey);
            return key?.GetValue(name) != null;
        }

        public void DeleteSetting(string name)
        {
            using var key = Registry.LocalMachine?.OpenSubKey(SettingsKey, true);
            key?.DeleteValue(name, false);
        }
    }

    public interface IServiceTagHelper
    {
        string GetServiceTag();
    }

    /// <summary>The service tag is the BIOS serial number (WMI Win32_BIOS).</summary>
    public class ServiceTagHelper : IServiceTagHelper
    {
        public string GetServiceTag()
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
            return searcher.Get().Cast<ManagementObject>().Select(m => m["SerialNumber"] as string).FirstOrDefault()?.Trim();
        }
    }

    public interface INetworkInterfaceWrapper
    {
        bool IsInternetAvailable();
        bool IsConnectionMetered();
        event EventHandler<DdaNetworkAvailabilityEventArgs> NetworkAvailabilityChanged;
    }

    public static class AppConfigurationHelper
    {
        /// <summary>A setting from the environment, else from the program's .config appSettings.</summary>
        public static string GetAppSetting(string key) => Environment.GetEnvironmentVariable(key) ?? ConfigurationManager.AppSettings[key];
    }

    public static class NetworkHelper
    {
        /// <summary>The system proxy for <paramref name="url"/>, or null when the url is reached directly.</summary>
        public static Uri GetSystemProxy(ILog log, string url)
        {
            var target = new Uri(url);
            var proxy = WebRequest.GetSystemWebProxy().GetProxy(target);
            log?.Debug($"NetworkHelper - GetSystemProxy - {(proxy == null || proxy == target ? "no proxy" : "proxy found")}");
            return proxy == null || proxy == target ? null : proxy;
        }
    }

    public static class SecurePathHelper
    {
        public static void SafeCreateDirectory(string path) => FileUtils.CreateSecureDirectory(path);

        /// <summary>Deletes the folder and its content unless it is a link (reparse point), which is refused.</summary>
        public static void SafeDeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
                return;
            if (File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint))
                throw new System.Security.SecurityException($"{path} is a link");
            Directory.Delete(path, true);
        }

        /// <summary>Deletes the file unless it is a link (reparse point), which is refused.</summary>
        public static void SafeDeleteFile(string path)
        {
            if (File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint))
                throw new System.Security.SecurityException($"{path} is a link");
            File.Delete(path);
        }
    }

    /// <summary>Downloads files through the system proxy.</summary>
    public class WebClientHelper : IDisposable
    {
        readonly ILog _log;
        readonly HttpClient _client = new HttpClient();

        public WebClientHelper(ILog log) => _log = log;

        public async Task DownloadFileTaskAsync(string url, string destinationFilePath)
        {
            using var response = await _client.GetAsync(url).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            using var file = File.Create(destinationFilePath);
            await response.Content.CopyToAsync(file).ConfigureAwait(false);
            _log?.Debug($"WebClientHelper - DownloadFileTaskAsync - {destinationFilePath}");
        }

        public void Dispose() => _client.Dispose();
    }
}

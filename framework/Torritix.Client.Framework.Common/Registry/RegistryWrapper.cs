using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Whether a read of a missing key throws.
    /// </summary>
    public enum ExceptionCheckBehavior
    {
        ThrowExceptions,
        DoNotThrowIfKeyNotFound,
    }

    /// <summary>
    /// Reads and writes under HKEY_LOCAL_MACHINE; key paths are relative to the hive.
    /// </summary>
    public interface IRegistryLocalMachine
    {
        string Hive { get; }
        bool SubKeyExists(string subKey);
        string[] GetSubKeys(string subKey);
        int GetRegKeyInt(string subKey, string name, int defaultValue = 0);
        string GetRegKeyString(string subKey, string name, string defaultValue = null);
        bool GetRegKeyBoolean(string subKey, string name, bool defaultValue = false);
        void SetRegKeyBoolean(string subKey, string name, bool value);
        void SetRegKeyInt(string subKey, string name, int value);
        void CreateSubKey(string subKey);
        void DeleteValue(string subKey, string name);
        IReadOnlyDictionary<string, object> GetEnumeratedValues(string subKey, ExceptionCheckBehavior behavior, ILog log);
    }

    /// <summary>
    /// Reads and writes under HKEY_CURRENT_USER; key paths are relative to the hive.
    /// </summary>
    public interface IRegistryCurrentUser
    {
        string Hive { get; }
        int GetRegKeyInt(string subKey, string name, int defaultValue = 0);
        void SetRegKeyInt(string subKey, string name, int value);
    }

    /// <summary>
    /// The Windows registry (64-bit view). A boolean is a DWORD 0 or 1.
    /// </summary>
    public class RegistryWrapper : IRegistryLocalMachine, IRegistryCurrentUser
    {
        private readonly RegistryHive _hive;

        private RegistryWrapper(RegistryHive hive)
        {
            _hive = hive;
        }

        public static IRegistryLocalMachine LocalMachine { get; } = new RegistryWrapper(RegistryHive.LocalMachine);

        public static IRegistryCurrentUser CurrentUser { get; } = new RegistryWrapper(RegistryHive.CurrentUser);

        public string Hive => _hive == RegistryHive.CurrentUser ? "HKEY_CURRENT_USER" : "HKEY_LOCAL_MACHINE";

        private RegistryKey Open(string subKey, bool writable = false)
        {
            using RegistryKey root = RegistryKey.OpenBaseKey(_hive, RegistryView.Registry64);
            return root.OpenSubKey(subKey, writable);
        }

        public bool SubKeyExists(string subKey)
        {
            using RegistryKey key = Open(subKey);
            return key != null;
        }

        public string[] GetSubKeys(string subKey)
        {
            using RegistryKey key = Open(subKey);
            return key?.GetSubKeyNames();
        }

        public int GetRegKeyInt(string subKey, string name, int defaultValue = 0)
        {
            using RegistryKey key = Open(subKey);
            return key?.GetValue(name) is int value ? value : defaultValue;
        }

        public string GetRegKeyString(string subKey, string name, string defaultValue = null)
        {
            using RegistryKey key = Open(subKey);
            return key?.GetValue(name) as string ?? defaultValue;
        }

        public bool GetRegKeyBoolean(string subKey, string name, bool defaultValue = false)
        {
            using RegistryKey key = Open(subKey);
            object value = key?.GetValue(name);
            return value == null ? defaultValue : Convert.ToInt32(value) != 0;
        }

        public void SetRegKeyBoolean(string subKey, string name, bool value)
        {
            using RegistryKey key = Open(subKey, true) ?? throw new InvalidOperationException($"{subKey} not found");
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public void SetRegKeyInt(string subKey, string name, int value)
        {
            using RegistryKey root = RegistryKey.OpenBaseKey(_hive, RegistryView.Registry64);
            using RegistryKey key = root.CreateSubKey(subKey);
            key.SetValue(name, value, RegistryValueKind.DWord);
        }

        public void CreateSubKey(string subKey)
        {
            using RegistryKey root = RegistryKey.OpenBaseKey(_hive, RegistryView.Registry64);
            root.CreateSubKey(subKey)?.Dispose();
        }

        public void DeleteValue(string subKey, string name)
        {
            using RegistryKey key = Open(subKey, true);
            key?.DeleteValue(name, false);
        }

        public IReadOnlyDictionary<string, object> GetEnumeratedValues(string subKey, ExceptionCheckBehavior behavior, ILog log)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            using RegistryKey key = Open(subKey);
            if (key == null)
            {
                log?.Trace($"GetEnumeratedValues: {subKey} not found");
                return behavior == ExceptionCheckBehavior.ThrowExceptions ? throw new InvalidOperationException($"{subKey} not found") : values;
            }

            foreach (string name in key.GetValueNames())
            {
                values[name] = key.GetValue(name);
            }

            return values;
        }
    }
}

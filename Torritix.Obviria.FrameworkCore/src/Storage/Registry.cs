/*
 * Reads, writes and deletes registry values and keys named by one composite path whose first part
 * names the hive. Each public method parses the path into a RegistryLocation and opens the hive
 * base key in a fixed registry view. If the path has a key part, the method opens that subkey,
 * acts on it and then disposes what it opened. Value paths end with the value name and key paths
 * do not, which is why Parse is called with different flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.Win32;

namespace Torritix.Obviria.FrameworkCore.Storage
{
    public static class Registry
    {
        private static readonly RegistryView _RegistryView;
        static Registry()
        {
            // A 32-bit process on a 64-bit OS is pointed at the 64-bit view, so it sees the same
            // keys as a 64-bit process instead of the redirected 32-bit view.
            _RegistryView = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Default;
        }

        public static object GetValue(string compositePath, object defaultValue)
        {
            var regLocation = RegistryLocation.Parse(compositePath, true);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);
            // A path with only the hive targets the base key itself; a missing subkey leaves null,
            // which the ?. chain below turns into defaultValue.
            var subregistry = (regLocation.KeyPath.PartCount > 0) ? baseKey.OpenSubKey((string)regLocation.KeyPath, false) : baseKey;
            try
            {
                return subregistry?.GetValue(regLocation.ValueName, defaultValue) ?? defaultValue;
            }
            finally
            {
                subregistry?.Dispose();
            }
        }

        public static void SetValue(string compositePath, object value, RegistryValueKind valueType)
        {
            var regLocation = RegistryLocation.Parse(compositePath, true);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);
            var subregistry = (regLocation.KeyPath.PartCount > 0) ? baseKey.OpenSubKey((string)regLocation.KeyPath, true) : baseKey;
            try
            {
                // The key is created only when it is missing, and CreateSubKey also builds any
                // missing parents; the created handle is disposed here, while an opened handle is
                // disposed in finally.
                using var createdkey = ((subregistry == null) && (regLocation.KeyPath.PartCount > 0)) ? baseKey.CreateSubKey((string)regLocation.KeyPath) : null;
                var writabkey = createdkey ?? subregistry;
                
                writabkey?.SetValue(regLocation.ValueName, value, valueType);
            }
            finally
            {
                subregistry?.Dispose();
            }
        }

        public static bool DeleteValue(string compositePath)
        {
            var regLocation = RegistryLocation.Parse(compositePath, true);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);
            var subregistry = (regLocation.KeyPath.PartCount > 0) ? baseKey.OpenSubKey((string)regLocation.KeyPath, true) : baseKey;
            try
            {
                // Returns true only when a value existed and was removed; a missing key or value
                // returns false.
                if (subregistry?.GetValue(regLocation.ValueName, null) != null)
                {
                    subregistry.DeleteValue(regLocation.ValueName, false);
                    return true;
                }
            }
            finally
            {
                subregistry?.Dispose();
            }

            return false;
        }

        public static bool CreateKey(string compositePath)
        {
            // Without a value name, every part after the hive is key path; for example,
            // HKCU\Software\Foo creates Software\Foo under HKEY_CURRENT_USER.
            var regLocation = RegistryLocation.Parse(compositePath, false);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);
            // A bare hive path creates nothing and returns false; a key that already exists still
            // returns true, because CreateSubKey opens it.
            if (regLocation.KeyPath.PartCount > 0)
            {
                baseKey.CreateSubKey((string)regLocation.KeyPath);
                return true;
            }

            return false;
        }

        public static bool DeleteKey(string compositePath)
        {
            var regLocation = RegistryLocation.Parse(compositePath, false);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);

            if (regLocation.KeyPath.PartCount > 0)
            {
                // The key is opened read-only just to test that it exists; DeleteSubKeyTree then
                // removes the key together with all its descendants.
                using var subregistry = baseKey.OpenSubKey((string)regLocation.KeyPath, false);
                if (subregistry != null)
                {                    
                    baseKey.DeleteSubKeyTree((string)regLocation.KeyPath, false);
                    return true;
                }
            }

            return false;
        }

        public static bool KeyExists(string compositePath)
        {
            var regLocation = RegistryLocation.Parse(compositePath, false);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);
            var subregistry = (regLocation.KeyPath.PartCount > 0) ? baseKey.OpenSubKey((string)regLocation.KeyPath, false) : baseKey;

            try
            {
                // A bare hive path always reports true, because the base key itself is used.
                return (subregistry != null);
            }
            finally
            {
                subregistry?.Dispose();
            }
        }

        public static IEnumerable<string> EnumerateKeys(string compositePath)
        {
            var regLocation = RegistryLocation.Parse(compositePath, false);
            using var baseKey = RegistryKey.OpenBaseKey(regLocation.Hive, _RegistryView);
            var subregistry = (regLocation.KeyPath.PartCount > 0) ? baseKey.OpenSubKey((string)regLocation.KeyPath, false) : baseKey;

            try
            {
                // GetSubKeyNames runs before the finally disposes the key, and only the path
                // joining is deferred; it uses the long root name, so child Foo of HKCU\Software
                // yields HKEY_CURRENT_USER\Software\Foo.
                return subregistry?.GetSubKeyNames().Select(item => System.IO.Path.Combine(regLocation.RootName, (string)regLocation.KeyPath, item)) ?? new string[0];
            }
            finally
            {
                subregistry?.Dispose();
            }
        }
    }

    /// <summary>
    /// Holds a parsed registry address: the hive, its long name, the key path under it and a value
    /// name.
    /// </summary>
    public struct RegistryLocation
    {
        private readonly RegistryHive _Hive;
        /// <summary>
        /// Always the long form such as HKEY_LOCAL_MACHINE, even when built from HKLM;
        /// EnumerateKeys uses it to build the paths it returns.
        /// </summary>
        private readonly string _RootName;
        private IO.Path<IO.BackSlash> _KeyPath;
        private string _ValueName;

        public RegistryHive Hive
        {
            get { return _Hive; }
        }

        public string RootName
        {
            get { return _RootName; }
        }

        /// <summary>
        /// KeyPath and ValueName are settable on a struct, so setting them on a copy, such as a
        /// value returned from a property, leaves the original unchanged.
        /// </summary>
        public IO.Path<IO.BackSlash> KeyPath
        {
            get { return _KeyPath; }
            set { _KeyPath = value; }
        }

        public string ValueName
        {
            get { return _ValueName; }
            set { _ValueName = value; }
        }

        public RegistryLocation(string rootName)
            : this(rootName, default(IO.Path<IO.BackSlash>))
        {
        }

        public RegistryLocation(string rootName, IO.Path<IO.BackSlash> keyPath)
            : this(rootName, keyPath, string.Empty)
        {
        }

        public RegistryLocation(string rootName, IO.Path<IO.BackSlash> keyPath, string valueName)
        {
            // Hive names match case-insensitively in short or long form; anything else throws
            // ArgumentOutOfRangeException.
            switch (rootName.ToUpper())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    _Hive = RegistryHive.LocalMachine;
                    _RootName = "HKEY_LOCAL_MACHINE";
                    break;

                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    _Hive = RegistryHive.ClassesRoot;
                    _RootName = "HKEY_CLASSES_ROOT";
                    break;

                case "HKCU":
                case "HKEY_CURRENT_USER":
                    _Hive = RegistryHive.CurrentUser;
                    _RootName = "HKEY_CURRENT_USER";
                    break;

                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    _Hive = RegistryHive.CurrentConfig;
                    _RootName = "HKEY_CURRENT_CONFIG";
                    break;

                case "HKEY_USERS":
                case "HKU":
                    _Hive = RegistryHive.Users;
                    _RootName = "HKEY_USERS";
                    break;

                case "HKPD":
                case "HKEY_PERFORMANCE_DATA":
                    _Hive = RegistryHive.PerformanceData;
                    _RootName = "HKEY_PERFORMANCE_DATA";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(rootName), $"'{rootName}' registry hive identifier is not recognized");
            }

            _KeyPath = keyPath;
            // A null value name becomes empty, which the registry API treats as the key's unnamed
            // default value.
            _ValueName = valueName ?? string.Empty;
        }

        public static RegistryLocation Parse(string compositePath, bool withValueName)
        {
            var rootedPath = new IO.Path<IO.BackSlash>(compositePath);
            if (withValueName)
            {
                // A value path needs the hive and a value name, so at least two parts; for
                // example, HKLM\Software\Foo\Bar has four parts, giving key path Subpath(1, 2) and
                // value name Bar.
                if (rootedPath.PartCount < 2)
                {
                    throw new ArgumentException("compositePath expected to have at least root registry name and value name where value name can be empty in the form 'ROOT_NAME\\Part1\\PartN\\ValueName'", nameof(compositePath));
                }

                return new RegistryLocation(rootedPath[0], rootedPath.Subpath(1, rootedPath.PartCount - 2), rootedPath[rootedPath.PartCount - 1]);
            }

            if (rootedPath.PartCount < 1)
            {
                throw new ArgumentException("compositePath expected to have at least root registry name where the key path can be empty in the form 'ROOT_NAME\\Part1\\PartN'", nameof(compositePath));
            }

            return new RegistryLocation(rootedPath[0], rootedPath.Subpath(1, rootedPath.PartCount - 1));
        }
    }
}

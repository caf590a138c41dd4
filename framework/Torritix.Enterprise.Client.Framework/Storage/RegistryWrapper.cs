using System;
using Microsoft.Win32;

namespace Torritix.Enterprise.Client.Framework.Storage
{
    public interface IRegistryLocalMachine
    {
        bool SubKeyExists(string subKeyPath);
    }

    /// <summary>
    /// The local machine registry; a key that can't be opened (no registry, no access) does not exist.
    /// </summary>
    public sealed class RegistryWrapper : IRegistryLocalMachine
    {
        public static IRegistryLocalMachine LocalMachine { get; } = new RegistryWrapper();

        public bool SubKeyExists(string subKeyPath)
        {
            try
            {
                using RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath.Replace(@"\\", @"\").TrimEnd('\\'));
                return key != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

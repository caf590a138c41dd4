/*
 * Connects the registry-backed store to the Registry helper. Reading, writing and deleting a value
 * at a composite path each pass directly to the matching static Registry call. The root key given
 * to the constructor is handled entirely by the base class.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Reflection;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.FrameworkCore.Storage;

namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class RegistryStorage : RegistryStorageBase
    {
        #region Constructors

        static RegistryStorage()
        {
        }

        public RegistryStorage(string rootKey)
            : base(rootKey)
        {
        }

        #endregion

        #region Overrides

        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            return Registry.GetValue(compositePath, defaultValue);
        }

        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            // The local value kind is converted to Microsoft.Win32.RegistryValueKind by a plain
            // enum cast, which maps members by numeric value.
            Registry.SetValue(compositePath, value, (Microsoft.Win32.RegistryValueKind)valueType);
        }

        protected override void DeleteRegistryValue(string compositePath)
        {
            Registry.DeleteValue(compositePath);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Serialization;

namespace Torritix.Enterprise.Client.Framework.Plugin.Toast.Settings
{
    public interface IToastMetadataStore
    {
        List<string> GetRebootToastFriendlyName();

        void AddRebootToastFriendlyName(string friendlyName);

        void RemoveRebootToastFriendlyName(string friendlyName);

        void ClearRebootFriendlyName();

        bool IsDisabledFriendlyNameInHashSet(string friendlyName);

        bool IsDisabledContractNameInHashSet(string contractName);

        bool AddDisabledFriendlyName(string friendlyName, string contractName);

        bool AddDisabledFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract);

        bool AddDisabledContractName(string contractName);

        bool RemoveDisabledFriendlyName(string friendlyName);

        bool RemoveDisabledFriendlyNames(List<string> friendlyNames);

        bool RemoveDisabledFriendlyNamesByContractName(string contractName);

        bool RemoveDisabledContractName(string contractName);

        void ClearDisabledFriendlyName();

        void ClearDisabledContractName();

        List<string> GetDisabledFriendlyName();

        List<string> GetDisabledContractName();

        List<string> GetDisabledFriendlyNameByContractName(string contractName);
    }

    /// <summary>
    /// The friendly names and contracts whose toasts are muted, and the reboot toasts to pull at the next start;
    /// kept in ToastMetadata.xml under the local data folder.
    /// </summary>
    public sealed class ToastMetadataStore : IToastMetadataStore
    {
        public class Metadata
        {
            public List<string> RebootToastFriendlyNames { get; set; } = new List<string>();

            /// <summary>
            /// Pairs of friendly name (Key) and contract (Value).
            /// </summary>
            public List<SerializableKeyValuePair<string, string>> DisabledFriendlyNames { get; set; } = new List<SerializableKeyValuePair<string, string>>();

            public List<string> DisabledContractNames { get; set; } = new List<string>();
        }

        private readonly FileInfo _File = new FileInfo(ApplicationData.GetLocalPathName("ToastMetadata.xml"));
        private Metadata _Metadata;

        private Metadata Data => _Metadata ??= Xml.Deserialize<Metadata>(_File) ?? new Metadata();

        private bool Save()
        {
            Xml.Serialize(Data, _File);
            return true;
        }

        public List<string> GetRebootToastFriendlyName() => Data.RebootToastFriendlyNames.ToList();

        public void AddRebootToastFriendlyName(string friendlyName)
        {
            if (!Data.RebootToastFriendlyNames.Contains(friendlyName))
            {
                Data.RebootToastFriendlyNames.Add(friendlyName);
                Save();
            }
        }

        public void RemoveRebootToastFriendlyName(string friendlyName)
        {
            if (Data.RebootToastFriendlyNames.Remove(friendlyName))
            {
                Save();
            }
        }

        public void ClearRebootFriendlyName()
        {
            Data.RebootToastFriendlyNames.Clear();
            Save();
        }

        public bool IsDisabledFriendlyNameInHashSet(string friendlyName) => Data.DisabledFriendlyNames.Any(pair => pair.Key == friendlyName);

        public bool IsDisabledContractNameInHashSet(string contractName) => Data.DisabledContractNames.Contains(contractName);

        public bool AddDisabledFriendlyName(string friendlyName, string contractName) => AddDisabledFriendlyNames(new List<Tuple<string, string>> { Tuple.Create(friendlyName, contractName) });

        public bool AddDisabledFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract)
        {
            foreach (var pair in friendlyNamesWithContract.Where(pair => !IsDisabledFriendlyNameInHashSet(pair.Item1)))
            {
                Data.DisabledFriendlyNames.Add(new SerializableKeyValuePair<string, string>(pair.Item1, pair.Item2));
            }

            return Save();
        }

        public bool AddDisabledContractName(string contractName)
        {
            if (!Data.DisabledContractNames.Contains(contractName))
            {
                Data.DisabledContractNames.Add(contractName);
            }

            return Save();
        }

        public bool RemoveDisabledFriendlyName(string friendlyName) => RemoveDisabledFriendlyNames(new List<string> { friendlyName });

        public bool RemoveDisabledFriendlyNames(List<string> friendlyNames)
        {
            Data.DisabledFriendlyNames.RemoveAll(pair => friendlyNames.Contains(pair.Key));
            return Save();
        }

        public bool RemoveDisabledFriendlyNamesByContractName(string contractName)
        {
            Data.DisabledFriendlyNames.RemoveAll(pair => pair.Value == contractName);
            return Save();
        }

        public bool RemoveDisabledContractName(string contractName)
        {
            Data.DisabledContractNames.Remove(contractName);
            return Save();
        }

        public void ClearDisabledFriendlyName()
        {
            Data.DisabledFriendlyNames.Clear();
            Save();
        }

        public void ClearDisabledContractName()
        {
            Data.DisabledContractNames.Clear();
            Save();
        }

        public List<string> GetDisabledFriendlyName() => Data.DisabledFriendlyNames.Select(pair => pair.Key).ToList();

        public List<string> GetDisabledContractName() => Data.DisabledContractNames.ToList();

        public List<string> GetDisabledFriendlyNameByContractName(string contractName) => Data.DisabledFriendlyNames.Where(pair => pair.Value == contractName).Select(pair => pair.Key).ToList();
    }
}

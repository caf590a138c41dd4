using System.Collections.Generic;
using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>The store of the current agent; its key list stands under its own entry.</summary>
public sealed partial class PersistentStore
{
    private static readonly Guid StoreNamespace = new("5b1e7c3a-9d24-4f86-a0c1-2e7d4b9f6a15");

    public PersistentStore(IDtpLog log)
        : base(log)
    {
        _agent = AgentInstance.Current;
        _log = log;
        _namespace = StoreNamespace;
        _keysGuid = "{8e4f2a90-1c7b-4d35-b6e8-73a9c05d2f41}";
        _keys = _agent.SecureDataLoad(typeof(HashSet<string>), ExpandKey(_keysGuid)) as HashSet<string> ?? new HashSet<string>();
    }
}

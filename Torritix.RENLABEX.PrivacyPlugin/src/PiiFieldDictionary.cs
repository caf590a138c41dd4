using System.Collections.Generic;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.RENLABEX.PrivacyPlugin;

/// <summary>
/// The PII fields per datatype, filled from the metadata vault's name lookups: a name the vault doesn't hold
/// (a null id) adds no entry, since no item of it can reach the transmission.
/// </summary>
internal class PiiFieldDictionary : Dictionary<DatatypeId, List<string>>
{
    public new void Add(DatatypeId? datatypeId, List<string> fields)
    {
        if (datatypeId is not null)
        {
            base.Add(datatypeId, fields);
        }
    }
}

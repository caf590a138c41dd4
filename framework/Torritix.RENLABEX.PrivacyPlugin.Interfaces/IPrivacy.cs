using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.RENLABEX.PrivacyPlugin.Interfaces
{
    /// <summary>
    /// The privacy plugin: replaces the PII fields of a transmission unit's payloads with one-way hashes.
    /// </summary>
    public interface IPrivacy : IAgentPlugin
    {
        Task<TransmissionDataUnit> AnonymizeAsync(TransmissionDataUnit transmissionDataUnit);
    }
}

using System;
using Torritix.Client.Framework.Common;

namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// The settings a product gives the Unified Agent's console side: the pipes to the elevated and unelevated agent,
    /// the certificate store, the registry path, and the product's and service's names.
    /// </summary>
    public interface IUnifiedAgentSettings : IFrameworkPlugin
    {
        Guid ElevatedPipeName { get; }

        Guid UnelevatedPipeName { get; }

        string CertificateStoreName { get; }

        string DTHRegistryPath { get; }

        string CompanyName { get; }

        string ProductName { get; }

        string ServiceName { get; }
    }
}

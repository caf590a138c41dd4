using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.Controller
{
    public static class ClientIdHelper
    {
        /// <summary>Gives the client configuration a client id (a new GUID) when it has none.</summary>
        public static async Task GenerateClientIdIfNull(IClientDataRepository repository, ILog log)
        {
            foreach (var configuration in await repository.SelectAsync<ClientConfiguration>().ConfigureAwait(false))
            {
                if (!string.IsNullOrEmpty(configuration.ClientId))
                    continue;
                configuration.ClientId = Guid.NewGuid().ToString();
                await repository.UpdateAsync(configuration).ConfigureAwait(false);
                log?.Info($"ClientIdHelper - GenerateClientIdIfNull - client id {configuration.ClientId} generated");
            }
        }
    }
}

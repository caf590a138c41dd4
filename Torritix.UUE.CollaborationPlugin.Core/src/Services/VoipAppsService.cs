/*
 * Reports the state of each VoIP app by asking the IVoipApps contract, fetched once at
 * construction, on every read of VoipAppsState.
 */
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CollaborationPlugin.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace Torritix.UUE.CollaborationPlugin.Core.Services
{
    public class VoipAppsService : IVoipAppsService
    {
        private readonly IRepository _repository;
        private readonly ILog _log;
        private IVoipApps _iVoipApps;

        public VoipAppsService(IRepository repository, ILog log)
        {
            _repository = repository;
            _log = log;
            _iVoipApps = _repository.GetConfiguration<IVoipApps>();
        }
        public IReadOnlyDictionary<VoipAppProvider, VoipAppState> VoipAppsState
        {
            get
            {
                // Default map, returned when the contract call or the cast below throws: Slack and
                // WebEx both NotAvailable.
                var state = new Dictionary<VoipAppProvider, VoipAppState>()
                {
                    {VoipAppProvider.Slack, VoipAppState.NotAvailable},
                    {VoipAppProvider.WebEx, VoipAppState.NotAvailable},
                };

                try
                {
                    // Casting through object lets any declared return type compile. At runtime the
                    // object must really be this Dictionary type; otherwise InvalidCastException
                    // lands in the catch and the default map is kept.
                    state = (Dictionary<VoipAppProvider, VoipAppState>)(object)_iVoipApps.GetVoipAppState();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "VoipAppsService: Call GetVoipAppState contract failed.");
                }

                return state;
            }
        }
    }
}

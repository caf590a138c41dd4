/*
 * Defines a single read-only map from each VoIP app provider to its current state.
 */
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using System.Collections.Generic;

namespace Torritix.UUE.CollaborationPlugin.Core.Interfaces
{
    public interface IVoipAppsService
    {
        IReadOnlyDictionary<VoipAppProvider, VoipAppState> VoipAppsState { get; }
    }
}

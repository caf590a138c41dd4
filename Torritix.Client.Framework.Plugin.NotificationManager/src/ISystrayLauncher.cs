/*
 * Launches the systray component for a Guid asynchronously, returning a bool; implementations are
 * disposable.
 */
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    interface ISystrayLauncher : IDisposable
    {
        Task<bool> LaunchAsync(Guid systrayId);
    }

}

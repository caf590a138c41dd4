/*
 * Locates the Platinum client SDK plugin through the agent's plugin manager, checks that the agent
 * reports the expected product name, and initializes the SDK under a 30-second cancellation token
 * before returning it. Every failure after the SDK is found is logged and rethrown, so callers
 * such as Telemetry.InitializeAsync must catch exceptions rather than test a result.
 */
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Client.Platinum;
using System;
using System.Threading.Tasks;

using ILog = Torritix.Obviria.Logger.ILog;
namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    public class ClientSdk
    {
        #region Constants

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(ClientSdk));
        private static readonly TimeSpan _InitializationTimeout = TimeSpan.FromSeconds(30);

        #endregion

        public static async Task<IPlatinumClientSdk> InitClientSdkAsync(IAgent agent)
        {
            Logger.Info("InitClientSdkAsync start");

            // If Platinum Client SDK is not available, throw error
            IPlatinumClientSdk clientSdk = ((IPluginManagerExposer) agent).PluginManager.FindPluginByType<IPlatinumClientSdk>(PluginResolution.DependencyOrder);
            // This throw sits outside the try, so a missing SDK is not logged by the catch below.
            if (clientSdk == null)
            {
                throw new Exception("Platinum Client SDK cannot be found.");
            }
            
            try
            {
                // The agent must report the expected product name.
                if (agent.ProductName != Constants.AppName)
                {
                    throw new Exception("Agent Product Name should be " + Constants.AppName + " and it is " + agent.ProductName);
                }
 
                var clientAppId = Constants.ClientAppId;

                // Time bound the initialization call.
                using (var cts = new System.Threading.CancellationTokenSource(_InitializationTimeout))
                {
                    await clientSdk.InitializeAsync(new TechHub.Sdk.Common.Identifiers.ClientAppId(clientAppId), cts.Token);

                    // The token is checked only after the await returns, so a call that finishes
                    // after 30 seconds without observing the token still ends in this timeout
                    // exception.
                    if (cts.IsCancellationRequested)
                    {
                        throw new Exception($"Platinum Client SDK initialization timeout ({_InitializationTimeout} seconds).");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Platinum Client SDK initialization failed. {e.GetType().Name} : {e.Message}", e);
                // Rethrowing with a bare throw keeps the original exception and stack for the
                // caller.
                throw;
            }
            
            return clientSdk;
        }
    }
}

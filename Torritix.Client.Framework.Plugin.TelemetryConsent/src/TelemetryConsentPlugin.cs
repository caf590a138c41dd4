using BELVEDOR.Common.Helpers;
using BELVEDOR.Manager.Interfaces;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;

namespace BELVEDOR.TelemetryConsentPlugin
{
    /// <summary>
    /// The customer's telemetry consent: an administrator's HKLM ConsentOverride (1 consent, 2 no consent, 0 none,
    /// as <see cref="TelemetryParseResponse"/>) wins over the HKLM ConsentConfirmed value. The unelevated side records
    /// the customer's choice as a <see cref="TelemetryConsentPreference"/> file in the telemetry folder; the elevated
    /// plugin watches that folder and writes the newest choice to HKLM.
    /// </summary>
    [Plugin(PluginId, "Telemetry Consent Plugin", PluginOrderGroupType.LowAgent, Version = "1.0.0")]
    [Descriptor(Description = "Telemetry consent")]
    [PublishedInterface(typeof(ITelemetryConsent), typeof(ITelemetryConsentUpdate))]
    [PublishedUnelevatedInterface(typeof(ITelemetryConsentUpdateUnelevated))]
    public class TelemetryConsentPlugin : BaseAgentPlugin, ITelemetryConsent, ITelemetryConsentUpdate, ITelemetryConsentUpdateUnelevated
    {
        private const string PluginId = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}";
        internal const string LogId = "TlmCnsPgn";
        private readonly ITelemetryConsentPluginParams _params;

        public event EventHandler TelemetryConsentChanged;

        public TelemetryConsentPlugin(IAgent agent) : this(agent, new TelemetryConsentPluginParams(agent))
        {
        }

        internal TelemetryConsentPlugin(IAgent agent, ITelemetryConsentPluginParams parameters) : base(agent, LogId)
        {
            _params = parameters;
        }

        protected override void OnPluginStarting()
        {
            _params.RegistryHelper.RegistryChangeDetected += OnTelemetryConsentChanged;
            Directory.CreateDirectory(TelemetryFileTracker.DefaultFolder);
            _params.FileSystemWatcherWrapper.Path = TelemetryFileTracker.DefaultFolder;
            _params.FileSystemWatcherWrapper.Changed += OnTelemetryFileChanged;
            _params.FileSystemWatcherWrapper.EnableRaisingEvents = true;
        }

        protected override void OnPluginStopping()
        {
            _params.FileSystemWatcherWrapper.EnableRaisingEvents = false;
            _params.FileSystemWatcherWrapper.Changed -= OnTelemetryFileChanged;
            _params.RegistryHelper.RegistryChangeDetected -= OnTelemetryConsentChanged;
        }

        public Task<bool> GetTelemetryConsentAsync()
            => Task.FromResult((TelemetryParseResponse?)_params.RegistryHelper.GetConsentOverrideRegistry() switch
            {
                TelemetryParseResponse.Consent => true,
                TelemetryParseResponse.NoConsent => false,
                _ => _params.RegistryHelper.GetConsentConfirmedRegistry(),
            });

        public Task UpdateTelemetryConsentAsync(bool customerConsent, CancellationToken cancellationToken)
        {
            _params.RegistryHelper.UpdateTelemetryConsentRegistry(customerConsent);
            OnTelemetryConsentChanged(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task UpdateTelemetryConsentUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken)
            => File.WriteAllTextAsync(Path.Combine(TelemetryFileTracker.DefaultFolder, nameof(TelemetryConsentPreference) + ".json"),
                JsonConvert.SerializeObject(new TelemetryConsentPreference { ConsentConfirmed = customerConsent }), cancellationToken);

        private void OnTelemetryFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                TelemetryParseResponse response = TelemetryFileTracker.ParseTelemetryFiles(Log, TelemetryFileTracker.DefaultFolder);
                if (response != TelemetryParseResponse.Unknown)
                {
                    UpdateTelemetryConsentAsync(response == TelemetryParseResponse.Consent, CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{nameof(OnTelemetryFileChanged)}: {e.Name} not applied");
            }
        }

        private void OnTelemetryConsentChanged(object sender, EventArgs e) => TelemetryConsentChanged?.Invoke(this, EventArgs.Empty);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _params.FileSystemWatcherWrapper.Dispose();
                _params.RegistryHelper.Dispose();
            }
        }
    }
}

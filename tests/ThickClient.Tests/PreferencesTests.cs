using BELVEDOR.Manager.Interfaces;
using BELVEDOR.ThickClient.PreferencesPlugin.Services;

namespace ThickClient.Tests;

public class PreferencesTests
{
    private sealed class ConsentPlugin : ITelemetryConsentUpdateUnelevated
    {
        public bool Consent { get; set; }
        public event EventHandler TelemetryConsentChanged;
        public Task<bool> GetTelemetryConsentAsync() => Task.FromResult(Consent);
        public Task UpdateTelemetryConsentUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken)
        {
            Consent = customerConsent;
            TelemetryConsentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task TelemetryConsent_IsReadAndWrittenThroughTheUnelevatedConsentPluginOnceItStarts()
    {
        var console = new FakeConsole();
        using var service = new TelemetryConsentService(console, new NullLog());
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetTelemetryConsentValueAsync());

        var plugin = new ConsentPlugin();
        console.Start(plugin);
        await service.UpdateTelemetryConsentValueUnelevatedAsync(true, CancellationToken.None);

        Assert.True(plugin.Consent);
        Assert.True(await service.GetTelemetryConsentValueAsync());
    }
}

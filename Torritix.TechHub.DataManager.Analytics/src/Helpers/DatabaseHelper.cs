using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Analytics.DataManager.Helpers;

/// <summary>The data manager's lookups that a read for a client makes on each candidate row.</summary>
internal sealed class DatabaseHelper(AnalyticsDataManager dataManager)
{
    public Task<bool> IsResultForClientAsync(long rowId, ClientAppId clientAppId, CancellationToken ct) => dataManager.IsAnalysisResultForClientAsync(rowId, clientAppId, ct);
}

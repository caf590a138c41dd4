namespace Torritix.TechHub.Common;

/// <summary>
///  Defines an interface that abstracts ReaderWriterLockSlim to allow it to be used in a Dependency Injection model.
///  Users should create their Locked Objects using dependency injection that derive from IReaderWriterDisposable.
///  Any code using such objects to protect should scope out their Safe Read and Safe Write blocks regardless
///  of whether they are in a "Using" or not.  The using object represents a scope to protect the lock rather
///  than the lock itself to be deterministic.
/// </summary>
public interface IReaderWriterDisposable : IDisposable
{
    /// <summary>Upgrades the lock to a write lock for the scope.</summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A value task that will be complete when the lock is in the expected mode.</returns>
    public ValueTask UpgradeAsync(CancellationToken ct);

    /// <summary>Upgrades the lock to a write lock for the scope.</summary>
    /// <param name="timeout">How long to wait to upgrade.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A value task that will be complete when the lock is in the expected mode.</returns>
    public ValueTask UpgradeAsync(TimeSpan timeout, CancellationToken ct);

    /// <summary>Queries to know if the lock can be upgraded.</summary>
    /// <returns>True if the lock can be upgraded.</returns>
    public bool IsUpgradeable();
}

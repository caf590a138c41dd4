namespace Torritix.TechHub.Client;

/// <summary>
/// Cancels a periodic collection request.
/// </summary>
public delegate Task CancelPeriodicCollectionRequest();

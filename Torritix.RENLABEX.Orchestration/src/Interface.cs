/*
 * Declares a parameterless, task-returning delegate type for cancelling periodic collection
 * requests.
 */
namespace Torritix.RENLABEX.Orchestration;

public delegate Task CancelPeriodicCollectionRequest();

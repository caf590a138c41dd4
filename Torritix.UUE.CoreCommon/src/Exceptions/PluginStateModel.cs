/*
 * Lists plugin lifecycle states, including three levels of dependency failure; Inactive is 0, so
 * an unset value reads as inactive.
 */
namespace Torritix.UUE.CoreCommon.Exceptions;

public enum PluginStateModel
{
    Inactive = 0,
    Active = 1,
    Activating = 2,
    Deactivating = 3,
    Busy = 4,
    ResetRequested = 5,
    HardDependencyFailure = 6,
    SoftDependencyFailure = 7,
    WeakDependencyFailure = 8,
    FailedOnStart = 9,
    FailedOnStop = 10,
    FailedOnActivate = 11,
    FailedOnDeactivate = 12,
    Blocked = 13,
    IgnoredOnStart = 14,
    IgnoredOnActivate = 15,
}

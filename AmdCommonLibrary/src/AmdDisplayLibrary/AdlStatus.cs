namespace AmdDisplayLibrary;

/// <summary>
/// ADL's return codes: zero and above succeed (some with a note), below zero fail.
/// </summary>
public enum AdlStatus
{
    OkWait = 4,
    OkRestart = 3,
    OkModeChange = 2,
    OkWarning = 1,
    Ok = 0,
    Err = -1,
    ErrNotInit = -2,
    ErrInvalidParam = -3,
    ErrInvalidParamSize = -4,
    ErrInvalidAdlIdx = -5,
    ErrInvalidControllerIdx = -6,
    ErrInvalidDisplayIdx = -7,
    ErrNotSupported = -8,
    ErrNullPointer = -9,
    ErrDisabledAdapter = -10,
    ErrInvalidCallback = -11,
    ErrResourceConflict = -12,
}

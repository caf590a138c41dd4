/*
 * Keeps a two-way map between arbitrary target objects and RegisteredObject handles in a single
 * dictionary, so a handle can be passed around in place of its target and resolved later. Every
 * synchronous and asynchronous operation enters the same one-slot SemaphoreSlim, keeping both
 * directions of an entry consistent. The Try variants report failure as false or (false, null),
 * while the others throw ArgumentException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

public class RegisteredObjectTable
{
    /// <summary>
    /// Holds each pair twice, target to handle and handle to target; keys use the target's own
    /// Equals and GetHashCode.
    /// </summary>
    private readonly Dictionary<object, object> _rot = new();
    private readonly SemaphoreSlim _sem = new(1, 1);

    private const string ObjectNotRegistered = "This object is not registered in the Registered Object Table";
    private const string BadTargetObject = "Target object cannot be an instance of RegisteredObject";

    public async Task<RegisteredObject> RegisterAsync(object targetObject, CancellationToken ct)
    {
        // A handle as target would clash with the handle keys stored in the same dictionary, so it
        // is rejected before waiting on the semaphore.
        if (targetObject is RegisteredObject) throw new ArgumentException(BadTargetObject);
        using (await _sem.DisposableWaitAsync(ct))
        {
            return CommonRegisterCode(targetObject);
        }
    }

    public RegisteredObject Register(object targetObject, CancellationToken ct)
    {
        if (targetObject is RegisteredObject) throw new ArgumentException(BadTargetObject);
        using (_sem.DisposableWait(ct))
        {
            return CommonRegisterCode(targetObject);
        }
    }

    private RegisteredObject CommonRegisterCode(object targetObject)
    {
        // Registering the same target again returns its existing handle: Register(a) gives h with
        // entries a to h and h to a, and a second Register(a) returns h with the dictionary
        // unchanged.
        if (_rot.TryGetValue(targetObject, out var r))
        {
            return (RegisteredObject) r;
        }
        var ro = new RegisteredObject();
        _rot.Add(targetObject, ro);
        _rot.Add(ro, targetObject);
        return ro;
    }

    // ReSharper disable once UnusedMethodReturnValue.Global
    public async Task<bool> TryRevokeAsync(RegisteredObject ro, CancellationToken ct)
    {
        using (await _sem.DisposableWaitAsync(ct))
        {
            // The handle's entry yields the target, which is the key of the reverse entry, so both
            // are removed together.
            if (!_rot.TryGetValue(ro, out var t)) return false;
            _rot.Remove(ro);
            _rot.Remove(t);
            return true;
        }
    }

    public bool TryRevoke(RegisteredObject ro, CancellationToken ct)
    {
        using (_sem.DisposableWait(ct))
        {
            if (!_rot.TryGetValue(ro, out var t)) return false;
            _rot.Remove(ro);
            _rot.Remove(t);
            return true;
        }
    }

    public async Task RevokeAsync(RegisteredObject ro, CancellationToken ct)
    {
        // Same removal as TryRevokeAsync, but an unknown handle becomes an ArgumentException.
        if (!await TryRevokeAsync(ro, ct)) throw new ArgumentException(ObjectNotRegistered);
    }

    public void Revoke(RegisteredObject ro, CancellationToken ct)
    {
        if (!TryRevoke(ro, ct)) throw new ArgumentException(ObjectNotRegistered);
    }

    public async Task<object> GetObjectAsync(RegisteredObject registeredObject, CancellationToken ct)
    {
        using (await _sem.DisposableWaitAsync(ct))
        {
            if (!_rot.TryGetValue(registeredObject, out var t)) throw new ArgumentException(ObjectNotRegistered);
            return t;
        }
    }

    public object GetObject(RegisteredObject registeredObject, CancellationToken ct)
    {
        using (_sem.DisposableWait(ct))
        {
            if (!_rot.TryGetValue(registeredObject, out var t)) throw new ArgumentException(ObjectNotRegistered);
            return t;
        }
    }

    public async Task<T> GetObjectAsync<T>(RegisteredObject registeredObject, CancellationToken ct) where T : class
    {
        // A registered target of the wrong type throws the same not-registered ArgumentException
        // as a missing handle.
        if (await GetObjectAsync(registeredObject, ct) is not T t) throw new ArgumentException(ObjectNotRegistered);
        return t;
    }

    public T GetObject<T>(RegisteredObject registeredObject, CancellationToken ct) where T : class
    {
        if (GetObject(registeredObject, ct) is not T t) throw new ArgumentException(ObjectNotRegistered);
        return t;
    }

    public async Task<(bool, T?)> TryGetObjectAsync<T>(RegisteredObject registeredObject, CancellationToken ct) where T : class
    {
        var (success, t) = await TryGetObjectAsync(registeredObject, ct);
        // A target of another type yields (false, null) rather than an exception.
        return (success && t is T t1) ? (true, t1) : (false, null);
    }

    public (bool, T?) TryGetObject<T>(RegisteredObject registeredObject, CancellationToken ct) where T : class
    {
        var (success, t) = TryGetObject(registeredObject, ct);
        return (success && t is T t1) ? (true, t1) : (false, null);
    }

    public async Task<(bool, object?)> TryGetObjectAsync(RegisteredObject registeredObject, CancellationToken ct)
    {
        // Any exception from GetObjectAsync, for a missing handle or otherwise, is swallowed and
        // reported as (false, null).
        try
        {
            var t = await GetObjectAsync(registeredObject, ct);
            return (true, t);
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch
        {
        }
        return (false, null);
    }

    public (bool, object?) TryGetObject(RegisteredObject registeredObject, CancellationToken ct)
    {
        try
        {
            var t = GetObject(registeredObject, ct);
            return (true, t);
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch
        {
        }
        return (false, null);
    }
}

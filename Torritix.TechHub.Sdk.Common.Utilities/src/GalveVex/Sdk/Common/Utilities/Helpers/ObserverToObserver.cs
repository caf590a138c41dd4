/*
 * Keeps one ObserverWrapper for each observer passed in. The map's key is the wrapper and its
 * value is the original, so calling Create again returns the same wrapper and Remove can find it
 * from the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

internal class ObserverToObserver<T> : DebugExProperty
{
    public ObserverToObserver(IDtpLog log) : base(log)
    {
    }

    private readonly Dictionary<IObserver<T>, IObserver<T>> _observersMap = new ();

    public IObserver<T> Create(IObserver<T> original)
    {
        // On a repeat call the original is already a value, so its existing wrapper is reused.
        if (_observersMap.ContainsValue(original))
        {
            return GetMapped(original);
        }

        var observerWrapper = new ObserverWrapper<T>(original);
        _observersMap.Add(observerWrapper, original);
        return observerWrapper;
    }

    public bool Remove(IObserver<T> original)
    {
        return _observersMap.Remove(GetMapped(original));
    }

    /// <summary>
    /// Scans the entries linearly, comparing by reference. If the observer was never wrapped, First
    /// throws InvalidOperationException, and Remove passes that exception on.
    /// </summary>
    private IObserver<T> GetMapped(IObserver<T> value)
    {
        return _observersMap.First(o => o.Value == value).Key;
    }
}

/*
 * Holds a disposable that is disposed along with this wrapper unless Relay first takes ownership,
 * so a using block cleans up on failure while the object can be handed out on success.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Auto-disposable object. Relays value.
    /// </summary>
    /// <typeparam name="T">Disposable type</typeparam>
    public class RelayDisposable<T> : IDisposable where T : class, IDisposable
    {
        private T _Disposable;

        public T Value => _Disposable;

        public RelayDisposable(T objDisposable)
        {
            _Disposable = objDisposable;
        }

        public T Relay()
        {
            // A second Relay, or one on a wrapper built with null, throws.
            if (_Disposable == null)
                throw new InvalidOperationException($"{typeof(T)} disposable already relayed or not initialized");

            var objValue = _Disposable;
            // Clearing the field makes Dispose skip the relayed object and makes Value return
            // null.
            _Disposable = null;

            return objValue;
        }

        public void Dispose()
        {
            _Disposable?.Dispose();
        }
    }
}

using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents single owner semantincs over disposable reference.
    /// </summary>
    /// <typeparam name="T">Type of the disposable.</typeparam>
    public class RelayDisposable<T> : IDisposable where T : class, IDisposable
    {
        /// <summary>
        /// Null once relayed. From then on, whoever received the instance is responsible for
        /// disposing it.
        /// </summary>
        private T _Disposable;

        /// <summary>
        /// Gets instance of disposable.
        /// </summary>
        public T Value => _Disposable;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayDisposable{T}"/> class.
        /// </summary>
        /// <param name="objDisposable">Disposable to wrap into <see cref="RelayDisposable{T}"/> instance.</param>
        public RelayDisposable(T objDisposable)
        {
            _Disposable = objDisposable;
        }

        /// <summary>
        /// Relays the disposable and gives away its ownership.
        /// </summary>
        /// <returns>Encapsulated disposable.</returns>
        public T Relay()
        {
            var objDisposable = _Disposable;

            if (objDisposable is not null)
            {
                // Clearing the field turns this wrapper's Dispose into a no-op, handing disposal
                // to the receiver.
                _Disposable = null;
            }
            else
            {
                // A second Relay, or a Relay on a wrapper built with null, throws.
                throw new InvalidOperationException($"{typeof(T)} disposable already relayed or not initialized");
            }

            return objDisposable;
        }

        /// <summary>
        /// Dispose owned disposable.
        /// </summary>
        public void Dispose()
        {
            _Disposable?.Dispose();
        }
    }
}

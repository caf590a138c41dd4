/*
 * Abstract base for transmitters: subclasses define equality, and Name defaults to the runtime
 * type's name.
 */
using System;
using System.Collections.Generic;

namespace Torritix.TechHub.Common
{
    public abstract class Transmitter : IEquatable<Transmitter>
    {
        public abstract bool Equals(Transmitter other);

        /// <summary>
        /// Each access builds a new instance, so compare with Equals, not reference equality.
        /// </summary>
        public static Astra Astra { get { return new Astra(); } }

        public static IReadOnlyList<Transmitter>All()
        {
            return new List<Transmitter> { Astra };
        }

        public virtual string Name => GetType().Name;
    }
}

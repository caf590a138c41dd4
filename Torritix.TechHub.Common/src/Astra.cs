/*
 * Transmitter whose instances all compare equal, since Transmitter.Astra returns a new object on
 * each access.
 */
using System;

namespace Torritix.TechHub.Common
{
    [Serializable]
    public class Astra : Transmitter
    {
        public override bool Equals(Transmitter other)
        {
            return (other != null) && (other is Astra);
        }

        public override string ToString()
        {
            return "Astra";
        }
    }
}

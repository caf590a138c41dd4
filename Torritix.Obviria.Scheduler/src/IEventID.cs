using System.Numerics;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// An event identifier that converts to and from one number (how <see cref="EventID"/> compares and stores it).
    /// </summary>
    public interface IEventID
    {
        BigInteger Translate();

        void Translate(BigInteger bigInteger);
    }

    public struct UInt32EventID : IEventID
    {
        private uint _Id;

        public UInt32EventID(uint id)
        {
            _Id = id;
        }

        BigInteger IEventID.Translate() => _Id;

        void IEventID.Translate(BigInteger bigInteger) => _Id = (uint)bigInteger;

        public static implicit operator EventID(UInt32EventID source) => new EventID(source);
    }
}

using Torritix.Obviria.Interop;
using System;
using System.Linq;
using System.Numerics;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Combines a Guid with a 32-bit sub-identifier into one 20-byte little-endian BigInteger.
    /// </summary>
    public struct GuidUInt32EventID: IEventID
    {
        private Guid _Guid;
        private uint _SubId;

        public GuidUInt32EventID(Guid guid, uint subId)
        {
            _Guid = guid;
            _SubId = subId;
        }

        BigInteger IEventID.Translate()
        {
            // Sixteen Guid bytes followed by four sub-id bytes; if the top byte has its high bit
            // set the number comes out negative, which the reverse still round-trips.
            return new BigInteger(_Guid.ToByteArray().Concat(BitConverter.GetBytes(_SubId)).ToArray());
        }

        void IEventID.Translate(BigInteger bigInteger)
        {
            var arr = bigInteger.ToByteArray();
            // BigInteger.ToByteArray drops trailing sign bytes (0x00 or 0xFF), so they are appended back up to
            // 20; an input longer than 20 bytes makes the count negative and Repeat throws.
            var ext = arr.Concat(Enumerable.Repeat<byte>(bigInteger.Sign < 0 ? (byte)0xFF : (byte)0, 20 - arr.Length)).ToArray(); // padding
            _Guid = new Guid(ext.Take(16).ToArray());
            _SubId = BitConverter.ToUInt32(ext, 16);
        }

        public static implicit operator EventID(GuidUInt32EventID source) => new EventID(source);
    }
}

using System.Linq;
using System.Numerics;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Numerics_BigInteger
    {
        /// <summary>
        /// Converts the given BigInteger into a Little Endian representation.
        /// </summary>
        /// <param name="bigInteger">The BigInteger object to convert to Little Endian.</param>
        /// <returns>A Little Endian representation of the BigInteger object. The BigInteger is stored
        /// in Little Endian format by default, so this function returns simply its array representation.</returns>
        public static byte[] ToLittleEndian(this BigInteger bigInteger)
        {
            // ToByteArray is little endian in two's complement and may include an extra sign byte.
            // For example, 128 gives 80 00.
            return bigInteger.ToByteArray();
        }

        /// <summary>
        /// Converts the given BigInteger into a Big Endian representation.
        /// </summary>
        /// <param name="bigInteger">The BigInteger object to convert to Big Endian.</param>
        /// <returns>A Big Endian representation of the BigInteger object. As the BigInteger is stored
        /// in Little Endian format by default, this function reverses its byte array representation.</returns>
        public static byte[] ToBigEndian(this BigInteger bigInteger)
        {
            // Reversing keeps any sign byte, which now comes first. For example, 128 gives 00 80.
            return bigInteger.ToByteArray().Reverse().ToArray();
        }
    }
}

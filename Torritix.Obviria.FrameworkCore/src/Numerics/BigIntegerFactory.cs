using System.Numerics;

namespace Torritix.Obviria.FrameworkCore.Numerics
{
    /// <summary>
    /// Converts between <see cref="BigInteger"/> and big-endian byte arrays (the order RSA key parameters use).
    /// </summary>
    public static class BigIntegerFactory
    {
        public static BigInteger FromBigEndian(byte[] data, bool isUnsigned) => new BigInteger(data, isUnsigned, isBigEndian: true);

        /// <summary>
        /// Returns the unsigned big-endian bytes, without the leading zero a sign byte would add.
        /// </summary>
        public static byte[] ToBigEndian(this BigInteger value) => value.ToByteArray(isUnsigned: true, isBigEndian: true);
    }
}

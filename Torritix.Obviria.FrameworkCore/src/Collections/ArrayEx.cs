/*
 * Byte-array helpers: a 32-bit hash over a byte range, null-aware equality, ordering of
 * equal-length arrays, and parsing of hex strings into bytes. The hash reads its input in 12-byte
 * blocks into three accumulators. It stirs them with MixHashPart after each block and once more
 * after the leftover bytes, then returns the third accumulator.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.FrameworkCore.Collections
{
    public static class ArrayEx
    {
        /// <summary>
        /// Hashes the whole array. A null array gets length 0, and the ranged overload then returns
        /// uiInitialCode unchanged.
        /// </summary>
        public static uint GetHashCode(Byte[] btarrValue, uint uiInitialCode) =>
                                                        GetHashCode(btarrValue, 0, (btarrValue != null) ? (uint)btarrValue.Length : 0, uiInitialCode);

        /// <summary>
        /// The caller must keep uiIndex + uiLength inside the array; a range past the end makes the
        /// indexer throw IndexOutOfRangeException. uiInitialCode seeds c, so the same bytes hashed
        /// with different seeds give different results.
        /// </summary>
        public static uint GetHashCode(Byte[] btarrValue, uint uiIndex, uint uiLength, uint uiInitialCode)
        {
            uint a, b, c;
            Int32 iWorkPos, iRemains;
            iRemains = (int)uiLength;

            a = b = 0x9e3779b9;
            c = uiInitialCode;
            iWorkPos = (int)uiIndex;

            if (btarrValue != null)
            {
                // Each 12-byte block is read as three little-endian 32-bit words; for example,
                // bytes 01 02 03 04 add 0x04030201 to a.
                while (iRemains >= 12)
                {
                    a += (uint)(btarrValue[iWorkPos + 0] + (btarrValue[iWorkPos + 1] << 8) + (btarrValue[iWorkPos + 2] << 16) + (btarrValue[iWorkPos + 3] << 24));
                    b += (uint)(btarrValue[iWorkPos + 4] + (btarrValue[iWorkPos + 5] << 8) + (btarrValue[iWorkPos + 6] << 16) + (btarrValue[iWorkPos + 7] << 24));
                    c += (uint)(btarrValue[iWorkPos + 8] + (btarrValue[iWorkPos + 9] << 8) + (btarrValue[iWorkPos + 10] << 16) + (btarrValue[iWorkPos + 11] << 24));
                    MixHashPart(ref a, ref b, ref c);
                    iWorkPos += 12;
                    iRemains -= 12;
                }

                // Adds the range length uiLength, so hashing a sub-range depends only on the
                // bytes in that range.
                c += uiLength;
                // The 0 to 11 leftover bytes fall through from the highest case down. With 5 left,
                // b gets byte 4 and a gets bytes 0 to 3. Bytes 8 to 10 go into c at shifts 8, 16
                // and 24.
                switch (iRemains)
                {
                    case 11:
                        c += (uint)btarrValue[iWorkPos + 10] << 24;
                        goto case 10;
                    case 10:
                        c += (uint)btarrValue[iWorkPos + 9] << 16;
                        goto case 9;
                    case 9:
                        c += (uint)btarrValue[iWorkPos + 8] << 8;
                        goto case 8;
                    case 8:
                        b += (uint)btarrValue[iWorkPos + 7] << 24;
                        goto case 7;
                    case 7:
                        b += (uint)btarrValue[iWorkPos + 6] << 16;
                        goto case 6;
                    case 6:
                        b += (uint)btarrValue[iWorkPos + 5] << 8;
                        goto case 5;
                    case 5:
                        b += btarrValue[iWorkPos + 4];
                        goto case 4;
                    case 4:
                        a += (uint)btarrValue[iWorkPos + 3] << 24;
                        goto case 3;
                    case 3:
                        a += (uint)btarrValue[iWorkPos + 2] << 16;
                        goto case 2;
                    case 2:
                        a += (uint)btarrValue[iWorkPos + 1] << 8;
                        goto case 1;
                    case 1:
                        a += btarrValue[iWorkPos + 0];
                        break;
                }

                // The final mix runs even when no bytes remain, so an empty non-null range still
                // returns a mixed value, unlike a null array.
                MixHashPart(ref a, ref b, ref c);
            }

            return c;
        }

        /// <summary>
        /// True for the same reference, including both null, and false if only one is null.
        /// Otherwise the lengths and then each byte must match.
        /// </summary>
        public static Boolean Equals(Byte[] btarrLeft, Byte[] btarrRight)
        {
            return (btarrLeft == btarrRight) ||
                   ((btarrLeft != null) && (btarrRight != null) && (btarrLeft.Length == btarrRight.Length) && btarrLeft.SequenceEqual(btarrRight));
        }
        /// <summary>
        /// Compares two arrays
        /// </summary>
        /// <returns>1 - left is greater than right, -1 left is less than right, 0 - difference not found</returns>
        /// <exception cref="ArgumentException">Throws if lengths of two compared arrays are not the same</exception>
        public static Int32 Compare(Byte[] btarrLeft, Byte[] btarrRight)
        {
            // Both arrays are dereferenced without null checks. Bytes compare as unsigned values
            // and the first difference decides: {1,2,3} against {1,5,0} returns -1 at index 1.
            Int32 iCount = btarrLeft.Length;
            if (iCount != btarrRight.Length)
            {
                throw new ArgumentException("Lengths of two compared arrays are not the same");
            }

            for (int i = 0; i < iCount; ++i)
            {
                Byte btLeft = btarrLeft[i], btRight = btarrRight[i];
                if (btLeft != btRight)
                {
                    return (btLeft < btRight) ? -1 : 1;
                }
            }

            return 0;
        }
        /// <summary>
        /// Each line subtracts the other two words and XORs in a shifted copy, spreading input bits
        /// across all three accumulators. It relies on uint arithmetic wrapping, which holds in the
        /// default unchecked context.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void MixHashPart(ref uint a, ref uint b, ref uint c)
        {
            a = a - b; a = a - c; a = a ^ (c >> 13);
            b = b - c; b = b - a; b = b ^ (a << 8);
            c = c - a; c = c - b; c = c ^ (b >> 13);
            a = a - b; a = a - c; a = a ^ (c >> 12);
            b = b - c; b = b - a; b = b ^ (a << 16);
            c = c - a; c = c - b; c = c ^ (b >> 5);
            a = a - b; a = a - c; a = a ^ (c >> 3);
            b = b - c; b = b - a; b = b ^ (a << 10);
            c = c - a; c = c - b; c = c ^ (b >> 15);
        }

        /// <summary>
        /// String length must be divisible by 2.
        /// It must contain two characters for
        /// one byte.
        /// e.g. string "0001020304050607"
        /// returns {0, 1, 2, 3, 4, 5, 6, 7}
        /// </summary>
        public static Byte[] ParseBytes(String strValue)
        {
            // Null or empty input yields an empty array rather than an exception.
            if (!String.IsNullOrEmpty(strValue))
            {
                if ((strValue.Length & 1) == 1)
                {
                    throw new ArgumentException("Input string lenght must be divisible by 2. Two characters per byte");
                }

                Byte[] btarrResult = new Byte[strValue.Length >> 1/*divide by 2*/];

                // Each pair of characters becomes one byte parsed as hex; for example, "0AFF"
                // gives {10, 255}. A pair with a non-hex character makes Byte.Parse throw
                // FormatException.
                for (int i = 0, j = 0; i < strValue.Length; i += 2)
                {
                    String strNext = strValue.Substring(i, 2);

                    btarrResult[j++] = Byte.Parse(strNext, System.Globalization.NumberStyles.AllowHexSpecifier);
                }

                return btarrResult;
            }
            else
            {
                return new Byte[0];
            }
        }
    }
}

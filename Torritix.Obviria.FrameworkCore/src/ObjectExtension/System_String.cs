/*
 * Adds string helpers: truncation with optional word-boundary cutting and dots, predicate
 * searches, and finding the nth match from either end. It also adds prefix and suffix helpers that
 * add only when missing, and conversion of a string to an encoded in-memory stream.
 */
using System;
using System.IO;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_String
    {
        /// <summary>
        /// Example: "hello world foo" with max 10, cut at space and dots. The limit becomes 7,
        /// LastIndexOf(' ', 7) finds index 5, and the result is "hello..." at 8 characters. The
        /// space itself is dropped.
        /// </summary>
        static public String CutAt(this String strValue, Int32 iMaxLength, Boolean bCutAtSpace, Boolean bAddDotsIfCut)
        {
            var iLength = strValue.Length;

            if (bAddDotsIfCut)
            {
                iMaxLength -= 3; // Save room for three dots: ..., if necessary
            }

            // When the limit is zero or less after reserving the dots, the result is empty even
            // for a short input. For example, max 3 with dots turns "ab" into "".
            if (iMaxLength > 0)
            {
                if (iLength > iMaxLength) // Trim, if we have to
                {
                    // This is the default - we cut off on a hard boundary
                    iLength = iMaxLength;

                    // OK, if user wants, we can cut at a spot between words
                    if (bCutAtSpace)
                    {
                        // Find the rightmost space
                        var iRightmostSpaceIndex = strValue.LastIndexOf(' ', iMaxLength);
                        // A space at index 0 is ignored, because cutting there would leave
                        // nothing, so the hard cut at iMaxLength is kept.
                        if (iRightmostSpaceIndex > 0) // If there's one, cut there, and not before
                        {
                            iLength = iRightmostSpaceIndex;
                        }
                    }
                    strValue = strValue.Substring(0, iLength);

                    // User can specify whether to add three dots at the end.
                    if (bAddDotsIfCut)
                    {
                        strValue += "...";
                    }
                }
                return strValue;
            }
            return String.Empty;
        }

        static public Int32 IndexOf(this String objThis, Func<Char, Boolean> isFound) => objThis.IndexOf(0, isFound);

        /// <summary>
        /// A linear scan from startIndex. It returns -1 when no character matches or when
        /// startIndex is at or past the end.
        /// </summary>
        static public Int32 IndexOf(this String objThis, Int32 startIndex, Func<Char, Boolean> isFound)
        {
            for (var index = startIndex; index < objThis.Length; index++)
            {
                if (isFound(objThis[index]))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Occurrences are counted from 1, and an iOccurence of zero or less returns -1 at once.
        /// Each search starts one past the last match, so overlaps count: "aaa", "aa", 2 returns 1.
        /// String.IndexOf(String, Int32) compares with the current culture.
        /// </summary>
        static public Int32 IndexOfOccurence(this String strValue, String strMatch, Int32 iOccurence)
        {
            var iOccurenceCounter = 1;
            var iIndex = -1;

            while (iOccurenceCounter <= iOccurence && (iIndex = strValue.IndexOf(strMatch, iIndex + 1)) != -1)
            {
                if (iOccurenceCounter == iOccurence) return iIndex;

                iOccurenceCounter++;
            }

            return -1;
        }

        static public Int32 IndexOfOccurence(this String strValue, Char cMatch, Int32 iOccurence)
        {
            var iOccurenceCounter = 1;
            var iIndex = -1;

            while (iOccurenceCounter <= iOccurence && (iIndex = strValue.IndexOf(cMatch, iIndex + 1)) != -1)
            {
                if (iOccurenceCounter == iOccurence) return iIndex;

                iOccurenceCounter++;
            }

            return -1;
        }

        /// <summary>
        /// Searches backwards, starting each search one before the last match. The iIndex &gt; 0
        /// guard stops once a match sits at index 0, so no negative start is passed. Example with a
        /// char: "a.b.c", '.', 2 finds 3, then 1, and returns 1.
        /// </summary>
        static public Int32 LastIndexOfOccurence(this String strValue, String strMatch, Int32 iOccurence)
        {
            var iOccurenceCounter = 1;
            var iIndex = strValue.Length;

            while (iOccurenceCounter <= iOccurence && iIndex > 0 && (iIndex = strValue.LastIndexOf(strMatch, iIndex - 1)) != -1)
            {
                if (iOccurenceCounter == iOccurence) return iIndex;

                iOccurenceCounter++;
            }

            return -1;
        }

        static public Int32 LastIndexOfOccurence(this String strValue, Char cMatch, Int32 iOccurence)
        {
            var iOccurenceCounter = 1;
            var iIndex = strValue.Length;

            while (iOccurenceCounter <= iOccurence && iIndex > 0 && (iIndex = strValue.LastIndexOf(cMatch, iIndex - 1)) != -1)
            {
                if (iOccurenceCounter == iOccurence) return iIndex;

                iOccurenceCounter++;
            }

            return -1;
        }

        /// <summary>
        /// Adds the prefix only when it is missing, so "world".Prepend("hello ") gives "hello
        /// world" and calling it again changes nothing. StartsWith and EndsWith here use the
        /// current culture.
        /// </summary>
        static public String Prepend(this String objThis, String value) => objThis.StartsWith(value) ? objThis : (value + objThis);

        static public String Append(this String objThis, String value) => objThis.EndsWith(value) ? objThis : (objThis + value);

        /// <summary>
        /// UTF-8 is used when no encoding is given. GetBytes writes no byte-order mark, and the
        /// stream starts at position 0.
        /// </summary>
        static public Stream AsStream(this String objThis, Encoding? objEncoding = null) => new MemoryStream((objEncoding ?? Encoding.UTF8).GetBytes(objThis));
    }
}

/*
 * Reads an exact number of characters from a StringReader, or throws.
 */
using System;
using System.IO;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_IO_StringReader
    {
        public static string Read(this StringReader objReader, int iCount)
        {
            var result = new char[iCount];
            // Characters are consumed even when too few remain. With "abc" left, Read(5) reads 3,
            // leaves the reader at the end and throws.
            var iLength = objReader.Read(result, 0, iCount);
            if (iLength == iCount)
            {
                return new string(result);
            }

            throw new InvalidOperationException($"Requested {iCount} characters but {iLength} characters are available");
        }
    }
}

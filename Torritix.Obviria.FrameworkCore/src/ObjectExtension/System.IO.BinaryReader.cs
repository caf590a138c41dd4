using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extension for the BinaryReader with more methods
    /// </summary>
    public static class System_IO_BinaryReader
    {
        public static string ReadLine(this BinaryReader reader)
        {
            StringBuilder sbBuffer = new StringBuilder();

            char cPrev;
            bool bRead = false;
            do
            {
                try
                {
                    cPrev = reader.ReadChar();
                    bRead = true;
                }
                catch (EndOfStreamException)
                {
                    // End of stream is treated as a line break, so the last line comes back
                    // without an error. At end of stream with nothing read, null is returned.
                    if (!bRead)
                    {
                        return null;
                    }
                    cPrev = '\n';
                }

                // A CR is dropped wherever it appears, not only just before LF, and LF alone ends
                // the line.
                if (cPrev != '\r' && cPrev != '\n')
                {
                    sbBuffer.Append(cPrev);
                }
            }
            while (cPrev != '\n');

            return sbBuffer.ToString();
        }

        public static string ReadUntil(this BinaryReader reader, string value, bool inclusive)
        {
            using (var wrapper = new FrameworkCore.IO.BasicBinaryReader(reader, true))
            {
                return wrapper.ReadUntil(value, inclusive);
            }
        }

        public static Encoding ReadByteOrderMark(this BinaryReader reader)
        {
            // The stream must be seekable because the position is restored after reading ahead.
            var position = reader.BaseStream.Position;
            var bom = reader.ReadBytes(4);
            if (bom.Length < 2)
            {
                reader.BaseStream.Position = position;
                return null;
            }

            // Analyze the byte order mark (BOM) if it exists.
            if (bom[0] == 0xFE && bom[1] == 0xFF)
            {
                // UTF-16 big endian: only the two mark bytes are skipped.
                reader.BaseStream.Position = position + 2;

                return new UnicodeEncoding(true, true);
            }

            if (bom[0] == 0xFF && bom[1] == 0xFE)
            {
                // FF FE followed by 00 00 is taken as UTF-32 little endian. Anything else after FF
                // FE means UTF-16 little endian.
                if (bom.Length < 4 || 
                    bom[2] != 0x00 || bom[3] != 0x00)
                {
                    reader.BaseStream.Position = position + 2;

                    return new UnicodeEncoding(false, true);
                }
                else
                {
                    // The position is not moved here, so it stays four bytes past the start and
                    // the UTF-32 mark counts as consumed.
                    return new UTF32Encoding(false, true);
                }
            }

            // The UTF-8 mark is three bytes, so only those are skipped and the fourth byte read is
            // given back.
            if (bom.Length >= 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
            {
                reader.BaseStream.Position = position + 3;

                return Encoding.UTF8;
            }

            if (bom.Length >= 4 && bom[0] == 0x00 && bom[1] == 0x00 && bom[2] == 0xFE && bom[3] == 0xFF)
            {
                return new UTF32Encoding(true, true);
            }

            // No mark was found, so every byte read is given back.
            reader.BaseStream.Position = position;

            // There is not Byte Order Mark (BOM) in the stream so there is no way to
            // detect the proper encoding.
            return null;
        }

        /// <summary>
        /// Reads the remaining bytes from the current stream position to the end of the stream.
        /// </summary>
        /// <remarks>
        /// Note: This is a safer version of BinaryReader.ReadBytes(int) which allows for reading
        /// until the end of the stream without knowing the end position.
        /// </remarks>
        public static byte[] ReadBytes(this BinaryReader reader)
        {
            List<byte> result = new List<byte>();

            int value;

            // Reads straight from BaseStream, skipping BinaryReader's own buffering. Data already
            // buffered in the reader is not included.
            while ((value = reader.BaseStream.ReadByte()) >= 0)
            {
                result.Add((byte)value);
            }

            return result.ToArray();
        }
    }
}

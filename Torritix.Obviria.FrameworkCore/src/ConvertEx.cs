/*
 * Provides conversion helpers: type conversion that also handles nullable and enum targets, hex
 * and percent encoding of byte arrays, and conversions between DateTime and Unix seconds,
 * JavaScript milliseconds and packed DOS date-times. The methods do not depend on each other. The
 * static constructor sets the two DateTime constants that the date conversions use.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Torritix.Obviria.FrameworkCore
{
    public sealed class ConvertEx
    {
        public static object? ChangeType(object? value, Type conversionType)
        {
            if (conversionType == null)
                throw new ArgumentNullException(nameof(conversionType));

            var conversionTypeInfo = conversionType.GetTypeInfo();
            
            if (conversionTypeInfo.IsGenericType &&
                (conversionType.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                // It's a nullable value type, so return null if value is null
                if (value == null)
                {
                    return null;
                }

                // Otherwise convert the value to the underlying type
                var underlyingConverter = new NullableConverter(conversionType);
                conversionType = underlyingConverter.UnderlyingType;
                conversionTypeInfo = conversionType.GetTypeInfo();
            }

            if (conversionTypeInfo.IsEnum)
            {
                // Handle strings first because we would want to parse them as names, not as values
                if (value is string stringValue)
                {
                    // Enum.Parse matches member names case-sensitively and also accepts numeric
                    // strings.
                    return Enum.Parse(conversionType, stringValue);
                }

                // Otherwise try to cast to the underlying type and then call ToObject
                return value switch
                {
                    byte v => Enum.ToObject(conversionType, v),
                    int v => Enum.ToObject(conversionType, v),
                    long v => Enum.ToObject(conversionType, v),
                    sbyte v => Enum.ToObject(conversionType, v),
                    short v => Enum.ToObject(conversionType, v),
                    uint v => Enum.ToObject(conversionType, v),
                    ulong v => Enum.ToObject(conversionType, v),
                    ushort v => Enum.ToObject(conversionType, v),
                    _ => Enum.ToObject(conversionType, value)
                };
            }

            // Other targets go through Convert.ChangeType with the current culture, so how a
            // string such as "1,5" is parsed depends on the culture settings of the thread.
            return Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture!);
        }

        public static byte[] HexStringDecode(string strValue)
        {
            // Each byte needs two hex digits, so an odd length is rejected before any parsing
            // starts.
            if (strValue.Length % 2 != 0)
            {
                throw new ArgumentException("Hex string must have complete byte array (21, 4e32, 65f021, etc.)");
            }

            var index = 0;
            var btarrResult = new byte[strValue.Length / 2];
            var textBuilder = new StringBuilder();

            // Digits are collected in pairs, so "4e32" gives 0x4E and then 0x32. Both letter cases
            // are accepted, and a pair that is not hex makes byte.Parse throw FormatException.
            foreach (var letter in strValue)
            {
                textBuilder.Append(letter);

                if (textBuilder.Length == 2)
                {
                    btarrResult[index++] = byte.Parse(textBuilder.ToString(), NumberStyles.HexNumber);
                    textBuilder.Clear();
                }
            }

            return (btarrResult);
        }

        public static string HexStringEncode(byte[] btarrValue)
        {
            var textBuilder = new StringBuilder();

            foreach (var bt in btarrValue)
            {
                // Writes two uppercase digits per byte, so {0x0A, 0xFF} becomes "0AFF", and
                // HexStringDecode turns that back into the same bytes.
                textBuilder.Append(bt.ToString("X2"));
            }

            return (textBuilder.ToString());
        }

        public static string UrlEncode(byte[] btarrValue)
        {
            var textBuilder = new StringBuilder();

            for (int i = 0; i < btarrValue.Length; i++)
            {
                var btValue = btarrValue[i];
                var char_value = (char)btValue;

                // Only the RFC 3986 unreserved characters pass through unchanged. Every other byte
                // is written as %XX, so a space (0x20) becomes "%20" and 0xE9 becomes "%E9".
                if (((char_value >= '0') && (char_value <= '9')) ||
                    ((char_value >= 'a') && (char_value <= 'z')) ||
                    ((char_value >= 'A') && (char_value <= 'Z')) ||
                    (char_value == '.') || (char_value == '-') || (char_value == '_') || (char_value == '~'))
                {
                    textBuilder.Append(char_value);
                }
                else
                {
                    textBuilder.Append('%');
                    textBuilder.Append(btValue.ToString("X2"));
                }
            }

            return (textBuilder.ToString());
        }

        public static byte[] UrlDecode(string strValue)
        {
            var btarrBuffer = new List<byte>();
            var textBuilder = new StringBuilder();

            var n = 0;

            while (n < strValue.Length)
            {
                var letter = strValue[n++];

                // A '%' starts an escape, and the next two characters are collected and parsed as
                // hex, so "a%20b" decodes to 0x61, 0x20, 0x62. An escape cut short by the end of
                // the string is dropped.
                if (letter == '%')
                {
                    textBuilder.Append(letter);
                    continue;
                }

                if (textBuilder.Length > 0)
                {
                    textBuilder.Append(letter);

                    if (textBuilder.Length == 3)
                    {
                        btarrBuffer.Add(byte.Parse(textBuilder.ToString(1, 2), NumberStyles.HexNumber));
                        textBuilder.Clear();
                    }

                    continue;
                }

                // Characters outside escapes are cast to byte, which keeps only their low 8 bits.
                btarrBuffer.Add((byte)letter);
            }

            return (btarrBuffer.ToArray());
        }

        static ConvertEx()
        {
            // The Unix epoch in UTC is the base for both Unix seconds and JavaScript milliseconds.
            // INVALID is 1980-01-01 with an unspecified kind, and FromDosTime returns it when a
            // value encodes an impossible date.
            JAN_1_1970 = new DateTime(year: 1970, month: 1, day: 1, hour: 0, minute: 0, second: 0, kind: DateTimeKind.Utc);
            INVALID = new DateTime(year: 1980, month: 1, day: 1, hour: 0, minute: 0, second: 0);
        }

        private static readonly DateTime JAN_1_1970;
        private static readonly DateTime INVALID;
        public static DateTime FromUnixDateTime(long lValue)
        {
            // The result has DateTimeKind.Utc because it is built from the UTC epoch.
            return JAN_1_1970.AddSeconds(lValue);
        }

        public static long ToUnixDateTime(DateTime sDateTime)
        {
            // Subtract ignores DateTimeKind, so the clock value of sDateTime is measured from the
            // epoch as given. The cast truncates, so 1.9 seconds become 1.
            return (long)sDateTime.Subtract(JAN_1_1970).TotalSeconds;
        }

        public static DateTime FromJavascriptDateTime(long lValue)
        {
            return JAN_1_1970.AddMilliseconds(lValue);
        }

        public static long ToJavascriptDateTime(DateTime sDateTime)
        {
            return (long)sDateTime.Subtract(JAN_1_1970).TotalMilliseconds;
        }

        public static DateTime FromDosTime(uint dateTime)
        {
            // The DOS layout runs from the high bits down: 7 bits of years since 1980, then 4 for
            // the month, 5 for the day, 5 for the hour, 6 for the minute and 5 for seconds halved.
            // A year field of 40 gives 2020, and a seconds field of 10 gives 20 seconds.
            var year = 1980 + (int)(dateTime >> 25);
            var month = (int)(dateTime >> 21) & 15;
            var day = (int)(dateTime >> 16) & 31;
            var hour = (int)(dateTime >> 11) & 31;
            var minute = (int)(dateTime >> 5) & 63;
            var second = ((int)dateTime & 31) * 2;

            try
            {
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (ArgumentException)
            {
            }

            // Fields that form no valid date, such as month 0 or minute 63, make the DateTime
            // constructor throw, and control ends up here.
            return INVALID;
        }

        public static uint ToDosTime(DateTime dateTime)
        {
            // The year offset is masked to 7 bits, so 2108 wraps to 1980. Seconds are halved, so
            // 59 is stored as 29 and decodes as 58.
            return (uint)((((((((((((dateTime.Year - 1980) & 0x7F) << 4) + dateTime.Month) << 5) + dateTime.Day) << 5)
                             + dateTime.Hour) << 6)
                            + dateTime.Minute) << 5)
                           + dateTime.Second / 2);
        }
    }
}

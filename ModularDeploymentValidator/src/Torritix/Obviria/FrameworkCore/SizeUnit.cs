/*
 * Wraps a byte count as a long and formats it in binary units, each step up dividing by 1024, or
 * parses such text back. ToString picks the smallest unit from B to PB whose next step the value
 * does not reach and formats through the matching ToXX method. Parse reverses this for a number
 * followed by an optional unit. Implicit conversions to and from long let it stand in for a plain
 * number, and equality compares only the stored count.
 */
using System;
using System.ComponentModel;

namespace Torritix.Obviria.FrameworkCore
{
    [TypeConverter(typeof(SizeUnitConverter))]
    public struct SizeUnit
    {
        /// <summary>
        /// Negative counts are accepted and, being below 1024, print as bytes in both ToString
        /// overloads.
        /// </summary>
        private readonly long _Value;

        public SizeUnit(long lValue)
        {
            _Value = lValue;
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is SizeUnit)
            {
                return _Value.Equals(((SizeUnit)obj)._Value);
            }

            return false;
        }

        public string ToB(bool bWithSpace)
        {
            string strSpace = bWithSpace ? " " : string.Empty;
            // Prints the raw count with no scaling, e.g. 500 gives "500 B" or "500B".
            return string.Format("{0}{1}B", _Value, strSpace);
        }

        public string ToB(string strFormat)
        {
            // A null format falls back to "{0} B"; a given format receives the raw long as
            // argument 0.
            return string.Format(strFormat ?? "{0} B", _Value);
        }

        public string ToKB(bool bWithSpace)
        {
            string strSpace = bWithSpace ? " " : string.Empty;
            // The format "#.0#" keeps one or two decimals and no leading zero: 1536 gives 1.5 and
            // "1.5KB", while 2048 gives "2.0KB".
            double dValue = ((double)(_Value)) / 1024;
            return string.Format("{0:#.0#}{1}KB", dValue, strSpace);
        }

        public string ToKB(string strFormat)
        {
            double dValue = ((double)(_Value)) / 1024;
            // A null format falls back to "{0:#.0#} KB"; a given format receives the value already
            // divided by 1024, as a double.
            return string.Format(strFormat ?? "{0:#.0#} KB", dValue);
        }

        public string ToMB(bool bWithSpace)
        {
            string strSpace = bWithSpace ? " " : string.Empty;
            // Divides by 1024 twice, e.g. 1572864 gives 1.5 and "1.5MB".
            double dValue = ((double)(_Value)) / 1024 / 1024;
            return string.Format("{0:#.0#}{1}MB", dValue, strSpace);
        }

        public string ToMB(string strFormat)
        {
            double dValue = ((double)(_Value)) / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} MB", dValue);
        }

        public string ToGB(bool bWithSpace)
        {
            string strSpace = bWithSpace ? " " : string.Empty;
            double dValue = ((double)(_Value)) / 1024 / 1024 / 1024;
            return string.Format("{0:#.0#}{1}GB", dValue, strSpace);
        }

        public string ToGB(string strFormat)
        {
            double dValue = ((double)(_Value)) / 1024 / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} GB", dValue);
        }

        public string ToTB(bool bWithSpace)
        {
            string strSpace = bWithSpace ? " " : string.Empty;
            double dValue = ((double)(_Value)) / 1024 / 1024 / 1024 / 1024;
            return string.Format("{0:#.0#}{1}TB", dValue, strSpace);
        }

        public string ToTB(string strFormat)
        {
            double dValue = ((double)(_Value)) / 1024 / 1024 / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} TB", dValue);
        }

        public string ToPB(bool bWithSpace)
        {
            string strSpace = bWithSpace ? " " : string.Empty;
            // Same pattern, with the value divided by 1024 five times.
            double dValue = ((double)(_Value)) / 1024 / 1024 / 1024 / 1024 / 1024;
            return string.Format("{0:#.0#}{1}PB", dValue, strSpace);
        }

        public string ToPB(string strFormat)
        {
            double dValue = ((double)(_Value)) / 1024 / 1024 / 1024 / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} PB", dValue);
        }

        public string ToString(string strNumberFormat, bool bWithSpace)
        {
            // The space choice is computed once and spliced into every format string below, except
            // in the bytes case, where ToB handles it.
            string strSpace = bWithSpace ? " " : string.Empty;

            // Example with strNumberFormat "0.00" and a space: 1023 prints "1023 B", and 1024
            // builds the format "{0:0.00} KB" and prints "1.00 KB". The number format is ignored
            // for bytes.
            if (_Value < 1024)
            {
                return ToB(bWithSpace);
            }

            if (_Value < 1024 * 1024)
            {
                return ToKB("{0:" + strNumberFormat + "}" + strSpace + @"KB");
            }

            if (_Value < 1024 * 1024 * 1024)
            {
                return ToMB("{0:" + strNumberFormat + "}" + strSpace + @"MB");
            }

            // The (long) cast makes the multiplication run in 64 bits: 1024 cubed still fits an
            // int, but multiplying by 1024 again would overflow it.
            if (_Value < 1024 * 1024 * 1024 * (long)1024)
            {
                return ToGB("{0:" + strNumberFormat + "}" + strSpace + @"GB");
            }

            if (_Value < 1024 * 1024 * 1024 * (long)1024 * 1024)
            {
                return ToTB("{0:" + strNumberFormat + "}" + strSpace + @"TB");
            }
            
            // Every value from 1024 to the fifth power upward, including values beyond 1024 PB, is
            // printed in PB.
            return ToPB("{0:" + strNumberFormat + "}" + strSpace + @"PB");
        }

        public string ToString(bool bWithSpace)
        {
            if (_Value < 1024)
            {
                return ToB(bWithSpace);
            }
            else if (_Value < 1024 * 1024)
            {
                return ToKB(bWithSpace);
            }
            else if (_Value < 1024 * 1024 * 1024)
            {
                return ToMB(bWithSpace);
            }
            else if (_Value < 1024 * 1024 * 1024 * (long)1024)
            {
                return ToGB(bWithSpace);
            }
            else if (_Value < 1024 * 1024 * 1024 * (long)1024 * (long)1024)
            {
                return ToTB(bWithSpace);
            }
            
            return ToPB(bWithSpace);
        }

        public override string ToString()
        {
            // Defaults to a space between number and unit, e.g. 1536 gives "1.5 KB".
            return ToString(true);
        }

        /// <summary>
        /// Lets plain long values be used where a SizeUnit is expected, and the operator below
        /// converts back without loss.
        /// </summary>
        public static implicit operator SizeUnit(long lValue)
        {
            return new SizeUnit(lValue);
        }

        public static implicit operator long(SizeUnit sValue)
        {
            return sValue._Value;
        }

        public static bool operator ==(SizeUnit sLeft, SizeUnit sRight)
        {
            // Equality compares only the byte count.
            return sLeft.Equals(sRight);
        }

        public static bool operator !=(SizeUnit sLeft, SizeUnit sRight)
        {
            return !(sLeft.Equals(sRight));
        }

        public static SizeUnit Parse(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                throw new ArgumentException("Value must not be null or empty");
            }

            // Scans the leading run of digits and dots. A sign, a leading space or a comma ends
            // the run, so " 5 KB" leaves an empty number and Convert.ToDecimal throws
            // FormatException.
            int iCount = 0;
            while (iCount < strValue.Length && (char.IsDigit(strValue[iCount]) || strValue[iCount] == '.'))
            {
                ++iCount;
            }

            decimal decAmount = Convert.ToDecimal(strValue.Substring(0, iCount));
            // The rest of the text, trimmed, is the unit. It is matched case-sensitively, so "kb"
            // is rejected.
            string strUnit = strValue.Substring(iCount).Trim();

            switch (strUnit)
            {
                // Example: "1.5 MB" gives 1.5 * 1024 * 1024 = 1572864. The cast to long truncates
                // fractions, so "1.7" gives 1, and it throws OverflowException if the product
                // exceeds the long range.
                case "": return new SizeUnit((long)decAmount);
                case "KB": return new SizeUnit((long)(decAmount * 1024));
                case "MB": return new SizeUnit((long)(decAmount * 1024 * 1024));
                case "GB": return new SizeUnit((long)(decAmount * 1024 * 1024 * 1024));
                case "TB": return new SizeUnit((long)(decAmount * 1024 * 1024 * 1024 * 1024));
                case "PB": return new SizeUnit((long)(decAmount * 1024 * 1024 * 1024 * 1024 * 1024));
            }

            throw new ArgumentOutOfRangeException("strUnit", "Unrecognized unit size");
        }
    }
}

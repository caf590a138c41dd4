/*
 * Wraps a byte count as an Int64 and converts it to and from readable binary sizes, where each
 * unit is 1024 of the one below. The ToXX methods format in one fixed unit, ToString picks the
 * largest unit whose value stays at least 1, and Parse reads text such as "1.5 MB" back into
 * bytes. Implicit conversions to and from Int64 and value-based equality let it stand in for a
 * plain number.
 */
using System;
using System.ComponentModel;

namespace Torritix.Obviria.FrameworkCore
{
	[TypeConverter(typeof(SizeUnitConverter))]
	public struct SizeUnit
	{
		readonly Int64 _Value;

		public SizeUnit(Int64 lValue)
		{
			this._Value = lValue;
		}

		public override Int32 GetHashCode()
		{
			return this._Value.GetHashCode();
		}

		public override Boolean Equals(Object obj)
		{
			return obj is SizeUnit && this._Value.Equals(((SizeUnit)obj)._Value);
		}

		public String ToB(Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";
			return $"{this._Value}{strSpace}B";
		}

		public String ToB(String strFormat)
		{
			return String.Format(strFormat ?? "{0} B", this._Value);
		}

		public String ToKB(Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";
			var dValue = ((Double)this._Value) / 1024;
			// The #.0# pattern keeps one or two decimals and drops a leading zero, so 1536 bytes
			// gives "1.5KB" and 512 bytes gives ".5KB".
			return $"{dValue:#.0#}{strSpace}KB";
		}

		public String ToKB(String strFormat)
		{
			var dValue = ((Double)this._Value) / 1024;
			// A null format falls back to the same #.0# pattern; a given format receives the
			// scaled Double as argument 0.
			return String.Format(strFormat ?? "{0:#.0#} KB", dValue);
		}

		public String ToMB(Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";
			var dValue = ((Double)this._Value) / 1024 / 1024;
			return $"{dValue:#.0#}{strSpace}MB";
		}

		public String ToMB(String strFormat)
		{
			var dValue = ((Double)this._Value) / 1024 / 1024;
			return String.Format(strFormat ?? "{0:#.0#} MB", dValue);
		}

		public String ToGB(Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";
			var dValue = ((Double)this._Value) / 1024 / 1024 / 1024;
			return $"{dValue:#.0#}{strSpace}GB";
		}

		public String ToGB(String strFormat)
		{
			var dValue = ((Double)this._Value) / 1024 / 1024 / 1024;
			return String.Format(strFormat ?? "{0:#.0#} GB", dValue);
		}

		public String ToTB(Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";
			var dValue = ((Double)this._Value) / 1024 / 1024 / 1024 / 1024;
			return $"{dValue:#.0#}{strSpace}TB";
		}

		public String ToTB(String strFormat)
		{
			var dValue = ((Double)this._Value) / 1024 / 1024 / 1024 / 1024;
			return String.Format(strFormat ?? "{0:#.0#} TB", dValue);
		}

		public String ToPB(Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";
			var dValue = ((Double)this._Value) / 1024 / 1024 / 1024 / 1024 / 1024;
			return $"{dValue:#.0#}{strSpace}PB";
		}

		public String ToPB(String strFormat)
		{
			var dValue = ((Double)this._Value) / 1024 / 1024 / 1024 / 1024 / 1024;
			return String.Format(strFormat ?? "{0:#.0#} PB", dValue);
		}

		public String ToString(String strNumberFormat, Boolean bWithSpace)
		{
			var strSpace = bWithSpace ? " " : "";

			// Values below 1024, including every negative value, print as whole bytes and ignore
			// strNumberFormat.
			if (this._Value < 1024)
			{
				return this.ToB(bWithSpace);
			}

			if (this._Value < (1024 * 1024))
			{
				// Doubled braces build a composite format: strNumberFormat "N1" with a space
				// becomes "{0:N1} KB", so 1536 bytes prints "1.5 KB".
				return this.ToKB($"{{0:{strNumberFormat}}}{strSpace}KB");
			}

			if (this._Value < (1024 * 1024 * 1024))
			{
				return this.ToMB($"{{0:{strNumberFormat}}}{strSpace}MB");
			}

			// The L suffix keeps this bound and the next in Int64, since 1024 to the fourth power
			// exceeds Int32.
			if (this._Value < (1024L * 1024 * 1024 * 1024))
			{
				return this.ToGB($"{{0:{strNumberFormat}}}{strSpace}GB");
			}

			if (this._Value < (1024L * 1024 * 1024 * 1024 * 1024))
			{
				return this.ToTB($"{{0:{strNumberFormat}}}{strSpace}TB");
			}

			return this.ToPB($"{{0:{strNumberFormat}}}{strSpace}PB");
		}

		public String ToString(Boolean bWithSpace)
		{
			if (this._Value < 1024)
			{
				return this.ToB(bWithSpace);
			}

			if (this._Value < (1024 * 1024))
			{
				return this.ToKB(bWithSpace);
			}

			if (this._Value < (1024 * 1024 * 1024))
			{
				return this.ToMB(bWithSpace);
			}

			if (this._Value < (1024L * 1024 * 1024 * 1024))
			{
				return this.ToGB(bWithSpace);
			}

			if (this._Value < (1024L * 1024 * 1024 * 1024 * 1024))
			{
				return this.ToTB(bWithSpace);
			}

			return this.ToPB(bWithSpace);
		}

		public override String ToString()
		{
			return this.ToString(true);
		}

		public static implicit operator SizeUnit(Int64 lValue)
		{
			return new SizeUnit(lValue);
		}

		public static implicit operator Int64(SizeUnit sValue)
		{
			return sValue._Value;
		}

		public static Boolean operator ==(SizeUnit sLeft, SizeUnit sRight)
		{
			return sLeft.Equals(sRight);
		}

		public static Boolean operator !=(SizeUnit sLeft, SizeUnit sRight)
		{
			return !sLeft.Equals(sRight);
		}

		public static SizeUnit Parse(String strValue)
		{
			if (String.IsNullOrEmpty(strValue))
			{
				throw new ArgumentException("Value must not be null or empty");
			}

			var iMultiplierStart = 0;

			// Advances past leading digits and periods, and the trimmed remainder is the unit: for
			// "1.5 MB" the number is "1.5" and the unit "MB", giving 1572864 bytes.
			for (; iMultiplierStart < strValue.Length && (Char.IsDigit(strValue[iMultiplierStart]) || strValue[iMultiplierStart] == '.'); iMultiplierStart++) ;

			// A sign, a leading space or a missing number leaves this substring empty or
			// unparsable, and Convert.ToDecimal then throws FormatException.
			var decValue = Convert.ToDecimal(strValue.Substring(0, iMultiplierStart));

			// Units are matched case-sensitively; the casts truncate fractional bytes ("1.5"
			// becomes 1) and throw OverflowException when the product exceeds Int64.
			switch (strValue.Substring(iMultiplierStart).Trim())
			{
			case "":
				return new SizeUnit((Int64)decValue);
			case "KB":
				return new SizeUnit((Int64)(decValue * 1024));
			case "MB":
				return new SizeUnit((Int64)(decValue * 1024 * 1024));
			case "GB":
				return new SizeUnit((Int64)(decValue * 1024 * 1024 * 1024));
			case "TB":
				return new SizeUnit((Int64)(decValue * 1024 * 1024 * 1024 * 1024));
			case "PB":
				return new SizeUnit((Int64)(decValue * 1024 * 1024 * 1024 * 1024 * 1024));
			default:
				throw new ArgumentOutOfRangeException("strUnit", "Unrecognized unit size");
			}
		}
	}
}

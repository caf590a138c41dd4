/*
 * Replaces ${Name} placeholders with values looked up by name. The dictionary and map overloads
 * use the plain pattern and write null values as "null". The FormatArgument overload also accepts
 * ${Name:Format} and passes the format text, or an empty string when there is none, to the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Torritix.Obviria.FrameworkCore
{
	public static class StringEx
	{
		static readonly Regex _SimpleRegex = new Regex(@"\$\{(?<Name>\w+?)\}", RegexOptions.Compiled);
		/// <summary>
		/// The format part stops at the first closing brace, so it cannot contain one.
		/// </summary>
		static readonly Regex _CustomRegex = new Regex(@"\$\{(?<Name>\w+?)(:(?<Format>.+?))?\}", RegexOptions.Compiled);

		public static String Format(String strFormat, IReadOnlyDictionary<String, Object> objArgsDict)
		{
			return Format(strFormat, (name) => objArgsDict[name]);
		}

		public static String Format(String strFormat, IStringFormatterMap objMap)
		{
			return Format(strFormat, (name) => objMap[name]);
		}

		public static String Format(String strFormat, FormatArgument fnFormatArgument)
		{
			return _CustomRegex.Replace(strFormat, (match) => fnFormatArgument(match.Groups["Name"].Value, match.Groups["Format"].Value));
		}

		static String Format(String strFormat, Func<String, Object> fnGetArgument)
		{
			return _SimpleRegex.Replace(strFormat, (match) => fnGetArgument(match.Groups["Name"].Value)?.ToString() ?? "null");
		}
	}
}

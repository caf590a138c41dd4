/*
 * Fills "${Name}" placeholders in a string from a dictionary, a formatter map or a callback. The
 * dictionary and map overloads replace only plain "${Name}" and print null values as "null". The
 * FormatArgument overload also matches "${Name:Format}" and passes the name and format text to the
 * callback, which produces the replacement.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Torritix.Obviria.FrameworkCore
{
    public static class StringEx
    {
        private static readonly Regex _SimpleRegex = new Regex(@"\$\{(?<Name>\w+?)\}", RegexOptions.Compiled);
        private static readonly Regex _CustomRegex = new Regex(@"\$\{(?<Name>\w+?)(:(?<Format>.+?))?\}", RegexOptions.Compiled);

        public static string Format(string strFormat, IReadOnlyDictionary<string, object> objArgsDict)
        {
            // Example: "Items: ${Count}" with Count mapped to 3 gives "Items: 3"; a name missing
            // from a Dictionary throws KeyNotFoundException.
            return Format(strFormat, name => objArgsDict[name]);
        }

        public static string Format(string strFormat, IStringFormatterMap objMap)
        {
            return Format(strFormat, name => objMap[name]);
        }

        public static string Format(string strFormat, FormatArgument fnFormatArgument)
        {
            return _CustomRegex.Replace(strFormat, match => fnFormatArgument(match.Groups["Name"].Value, match.Groups["Format"].Value));
        }

        private static string Format(string strFormat, Func<string, object> fnGetArgument)
        {
            // "${Name:Format}" does not match this pattern and is left unchanged.
            return _SimpleRegex.Replace(strFormat, match => fnGetArgument(match.Groups["Name"].Value)?.ToString() ?? "null");
        }
    }
}

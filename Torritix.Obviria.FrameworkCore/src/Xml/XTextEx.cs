/*
 * Text node that writes its value escaped as usual, except that matched control characters and
 * surrogates become numeric character references; "a", then U+0001, then "b" is written as "a",
 * "&#1;", "b".
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.Obviria.FrameworkCore.Xml
{
	public class XTextEx : XText
	{
		public XTextEx(String value)
			: base(value)
		{
		}

		public XTextEx(XText other)
			: base(other)
		{
		}

		public override void WriteTo(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (this.Value.Length > 0)
			{
				// Each pass writes the plain run before the next match, then the match as a
				// reference, and advances past it.
				for (Int32 iStartIndex = 0; ;)
				{
					// Matches C0 controls other than tab, line feed and carriage return, plus any
					// surrogate code unit. Each match (a valid surrogate pair as one code point) is emitted as "&#N;".
					var iMatchIndex = ObjectExtension.System_String.IndexOf(this.Value, iStartIndex, item => !((item < '\0' || item > '\x0008') && (item < '\x000B' || item > '\x000C') && (item < '\x000E' || item > '\x001F') && (item < '\xD800' || item > '\xDFFF')));

					var iCount = iMatchIndex - iStartIndex;
					if (iCount > 0)
					{
						writer.WriteString(this.Value.Substring(iStartIndex, iCount));

						// WriteRaw keeps the ampersand literal, where WriteString would escape it.
						// A lone surrogate gives its code unit value, so U+D800 becomes
						// "&#55296;".
						writer.WriteRaw($"&#{(Char.IsSurrogatePair(this.Value, iMatchIndex) ? Char.ConvertToUtf32(this.Value, iMatchIndex) : this.Value[iMatchIndex])};");
					}
					else if (iCount < 0)
					{
						// A match index below the start means no further match, so the rest is
						// written as plain text.
						iCount = this.Value.Length - iStartIndex;
						if (iCount > 0)
						{
							writer.WriteString(this.Value.Substring(iStartIndex, iCount));
						}

						break;
					}
					else
					{
						writer.WriteRaw($"&#{(Char.IsSurrogatePair(this.Value, iMatchIndex) ? Char.ConvertToUtf32(this.Value, iMatchIndex) : this.Value[iMatchIndex])};");
					}

					iStartIndex = iMatchIndex + (Char.IsSurrogatePair(this.Value, iMatchIndex) ? 2 : 1);
				}
			}
		}
	}
}

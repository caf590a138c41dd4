/*
 * A path delimiter that turns forward slashes into backslashes and then strips any leading
 * backslashes.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public struct BackSlash : IPathDelimiter
	{
		public string Delimiter => "\\";

		public string Normalize(string sourcePath)
		{
			return sourcePath.Replace("/", Delimiter).TrimStart(Convert.ToChar(Delimiter));
		}
	}
}

/*
 * A path delimiter that turns backslashes into forward slashes and then strips any leading forward
 * slashes.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public struct ForwardSlash : IPathDelimiter
	{
		public string Delimiter => "/";

		public string Normalize(string sourcePath)
		{
			return sourcePath.Replace("\\", Delimiter).TrimStart(Convert.ToChar(Delimiter));
		}
	}
}

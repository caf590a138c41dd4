/*
 * A single-dot delimiter; normalizing only strips leading dots.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public struct Dot : IPathDelimiter
	{
		public string Delimiter => ".";

		public string Normalize(string sourcePath)
		{
			return sourcePath.TrimStart(Convert.ToChar(Delimiter));
		}
	}
}

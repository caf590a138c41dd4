/*
 * A path delimiter of "." whose normalizing strips every leading dot from a path.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;

    public struct Dot : IPathDelimiter
    {
        public String Delimiter => ".";
        public String Normalize (String sourcePath) => sourcePath.TrimStart(Convert.ToChar(Delimiter));
    }
}

/*
 * A path delimiter of "/" that turns backslashes into slashes and then strips every leading slash.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;

    public struct ForwardSlash : IPathDelimiter
    {
        public String Delimiter => "/";
        public String Normalize(String sourcePath) => sourcePath.Replace("\\", Delimiter).TrimStart(Convert.ToChar(Delimiter));
    }
}

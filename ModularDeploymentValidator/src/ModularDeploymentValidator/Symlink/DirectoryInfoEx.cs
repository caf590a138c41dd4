/*
 * Extension that wraps a DirectoryInfo's full path in a ReparsePoint for link checks and removal.
 */
using System.IO;

namespace ModularDeploymentValidator.Symlink
{
    public static class DirectoryInfoEx
    {
        public static ReparsePoint GetReparsePoint(this DirectoryInfo directoryInfo)
        {
            return new ReparsePoint(directoryInfo);
        }
    }
}

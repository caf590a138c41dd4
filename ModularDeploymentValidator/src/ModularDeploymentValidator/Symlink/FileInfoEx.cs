/*
 * Extension that wraps a FileInfo's full path in a ReparsePoint for link checks and removal.
 */
using System.IO;

namespace ModularDeploymentValidator.Symlink
{
    public static class FileInfoEx
    {
        public static ReparsePoint GetReparsePoint(this FileInfo fileInfo)
        {
            return new ReparsePoint(fileInfo);
        }
    }
}

/*
 * Adds GetReparsePoint to any FileSystemInfo, wrapping it in a new ReparsePoint on each call.
 */
using System.IO;
using Torritix.Obviria.FrameworkCore.IO;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_IO_FileSystemInfo
    {
        public static ReparsePoint GetReparsePoint(this FileSystemInfo objThis)
        {
            return new ReparsePoint(objThis);
        }
    }
}

/*
 * Extension methods for DirectoryInfo. SafeCreate creates a directory and reports the outcome as a
 * FlagResult: a blank path or a path already taken by a file gives false, an existing directory
 * gives true, and only the caught exceptions are wrapped. RecursiveDeleteReparsePoint walks from
 * the directory up through its parents, using GetReparsePoint to spot symbolic links and remove
 * them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Torritix.Obviria.FrameworkCore.IO;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_IO_DirectoryInfo
    {
        public static FlagResult SafeCreate(this DirectoryInfo objThis)
        {
            // A whitespace-only path is refused with a warning before any file system call.
            if (String.IsNullOrWhiteSpace(objThis.FullName))
            {
                Trace.TraceWarning("Empty paths are not supported.");
                return new FlagResult(false);
            }

            try
            {
                // An existing file at the same path gives false here, so a file is never mistaken
                // for a directory.
                FileInfo file = new FileInfo(objThis.FullName);
                if (file.Exists)
                {
                    Trace.TraceWarning("File paths are not supported by this method.");
                    return new FlagResult(false);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                return new FlagResult(new FileInfoUnauthorizedAccessException("Access to the path is denied.", ex));
            }
            catch (NotSupportedException ex)
            {
                return new FlagResult(new FileInfoNotSupportedException("Path contains colon (:) in the middle.", ex));
            }

            // An existing directory is a success without calling Create.
            if (objThis.Exists)
            {
                return new FlagResult(true);
            }

            try
            {
                objThis.Create();
            }
            catch (DirectoryNotFoundException ex)
            {
                return new FlagResult(new DirectoryInfoDirectoryNotFoundException("Path was not found.", ex));
            }
            catch (DriveNotFoundException ex)
            {
                return new FlagResult(new DirectoryInfoDriveNotFoundException("Could not find the specified drive.", ex));
            }

            return new FlagResult(true);
        }

        public static void RecursiveDeleteReparsePoint(this DirectoryInfo objThis)
        {
            // The loop ends when Parent returns null at the root, so every ancestor is checked.
            while (objThis != null)
            {
                ReparsePoint reparsePoint = objThis.GetReparsePoint();
                if (reparsePoint.IsSymbolicLink)
                {
                    // This is a symbolic link, so we need to delete it.
                    reparsePoint.Delete();

                    // Delete the original object.
                    if (Directory.Exists(objThis.FullName))
                    {
                        new DirectoryInfo(objThis.FullName).Delete();
                    }
                    else
                    {
                        File.Delete(objThis.FullName);
                    }
                }

                objThis = objThis.Parent;
            }
        }
    }
}

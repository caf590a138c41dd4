using System;
using System.IO;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security.Interfaces;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// <see cref="IFilesystem"/> over System.IO.
    /// </summary>
    public class Filesystem : IFilesystem
    {
        public static IFilesystem Instance { get; } = new Filesystem();

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void DirectoryCreate(string path) => Directory.CreateDirectory(path);

        public bool FileExists(string path) => File.Exists(path);

        public void FileDelete(string path) => File.Delete(path);

        public Stream FileStreamCreate(string path, FileMode mode, FileAccess access, FileShare share) => new FileStream(path, mode, access, share);
    }

    /// <summary>
    /// Holds a file open for reading and shares it for reading only, so no one can change or delete it while locked.
    /// </summary>
    public class FileLock : IFileLock
    {
        private FileStream _stream;

        public FileLock(string path, PathCheckOption pathCheckOption, bool lockNow)
        {
            Path = path;
            PathCheckOption = pathCheckOption;
            if (lockNow)
            {
                Lock();
            }
        }

        /// <summary>Locks with the access and sharing the options name.</summary>
        public FileLock(string path, PathCheckOption pathCheckOption, bool lockNow, FileLockOptions options)
            : this(path, pathCheckOption, false)
        {
            _options = options;
            if (lockNow)
            {
                Lock();
            }
        }

        private readonly FileLockOptions _options = new FileLockOptions(FileAccess.Read, FileShare.Read);

        public string Path { get; }

        public PathCheckOption PathCheckOption { get; }

        public bool Locked => _stream != null;

        public void Lock()
        {
            _stream ??= new FileStream(Path, FileMode.Open, _options.Access, _options.Share);
        }

        public void Unlock()
        {
            _stream?.Dispose();
            _stream = null;
        }

        public void Dispose() => Unlock();
    }

    /// <summary>
    /// Checks paths before the framework writes to them.
    /// </summary>
    public static class PathHelper
    {
        public static PathCheckErrorCodes ValidateDirectoryPath(string path, PathCheckOption option)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return PathCheckErrorCodes.EmptyPath;
            }

            if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                return PathCheckErrorCodes.InvalidCharacters;
            }

            if (!System.IO.Path.IsPathRooted(path))
            {
                return PathCheckErrorCodes.NotRooted;
            }

            if (option != PathCheckOption.FilenameAllowsTrailingWhiteSpaces && path != path.TrimEnd())
            {
                return PathCheckErrorCodes.TrailingWhiteSpace;
            }

            return PathCheckErrorCodes.NoError;
        }

        /// <summary>
        /// Tells whether the file or one of the folders above it is a link.
        /// </summary>
        public static PathRedirectionReturn CheckPathRedirection(string path)
        {
            var file = new FileInfo(path);
            if (file.Exists && file.LinkTarget != null)
            {
                return PathRedirectionReturn.FilePathRedirectedToAnotherFilePath;
            }

            for (var directory = file.Directory; directory != null; directory = directory.Parent)
            {
                if (directory.Exists && directory.LinkTarget != null)
                {
                    return PathRedirectionReturn.DirectoryRedirected;
                }
            }

            return PathRedirectionReturn.NoRedirection;
        }
    }
}

using System;
using System.IO;

namespace Torritix.Client.Framework.Security.Interfaces
{
    /// <summary>
    /// A lock that keeps a file from being changed or deleted by others until <see cref="Unlock"/>.
    /// </summary>
    public interface IFileLock : IDisposable
    {
        bool Locked { get; }

        void Unlock();
    }

    /// <summary>
    /// How strictly a path is checked.
    /// </summary>
    public enum PathCheckOption
    {
        None,
        PathCheckNone = None,
        FilenameAllowsTrailingWhiteSpaces
    }

    /// <summary>
    /// The result of a path check.
    /// </summary>
    public enum PathCheckErrorCodes
    {
        NoError,
        EmptyPath,
        NotRooted,
        InvalidCharacters,
        TrailingWhiteSpace
    }

    /// <summary>
    /// Whether a path leads elsewhere through a link (symbolic link, junction).
    /// </summary>
    public enum PathRedirectionReturn
    {
        NoRedirection,
        FilePathRedirectedToAnotherFilePath,
        DirectoryRedirected
    }
}

using System.IO;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// The access a <see cref="FileLock"/> opens its file with and the sharing it allows others.
    /// </summary>
    public record FileLockOptions(FileAccess Access, FileShare Share);
}

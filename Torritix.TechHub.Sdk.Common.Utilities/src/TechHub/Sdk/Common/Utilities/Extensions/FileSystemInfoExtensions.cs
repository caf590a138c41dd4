namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class FileSystemInfoExtensions
{
    /// <summary>True for a symbolic link or another reparse point.</summary>
    public static bool IsSymLink(this FileSystemInfo item)
        => item.Exists && (item.LinkTarget is not null || item.Attributes.HasFlag(FileAttributes.ReparsePoint));
}

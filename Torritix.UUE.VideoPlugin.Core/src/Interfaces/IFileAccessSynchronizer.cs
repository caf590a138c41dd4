namespace Torritix.UUE.VideoPlugin.Core.Interfaces;

/// <summary>
/// Interface to read and write file data synchornously.
/// </summary>
public interface IFileAccessSynchronizer
{
    /// <summary>
    /// This method reads the data from the file stored at the specified file path.
    /// </summary>
    /// <param name="filePath">Full path of the file.</param>
    /// <returns>The data returned from the file.</returns>
    string ReadFile(string filePath);

    /// <summary>
    /// This method writes the data content to the file stored at the specified file path.
    /// </summary>
    /// <param name="filePath">Full path of the file.</param>
    /// <param name="content">The data to write to the file.</param>
    void WriteFile(string filePath, string content);
}

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    ///     Interface to encapsulate a delimiter for a logical path in a data storage operation.
    /// </summary>
    public interface IPathDelimiter
    {
        /// <summary>
        ///     Gets delimiter.
        /// </summary>
        string Delimiter { get; }

        /// <summary>
        ///     Normalizes <paramref name="sourcePath" /> using new delimiter.
        /// </summary>
        /// <param name="sourcePath">
        ///     This is source path containing old delimiter.
        /// </param>
        /// <returns>
        ///     Normalized path this new delimiter.
        /// </returns>
        string Normalize(string sourcePath);
    }
}

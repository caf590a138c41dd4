namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class StreamReaderExtensions
{
    /// <summary>The next line of text, without its line ending; null at the end of the stream.</summary>
    public static string? ReadOneLine(this StreamReader reader) => reader.ReadLine();

    /// <summary>Moves the underlying stream and drops what the reader had buffered, so the next read starts there.</summary>
    public static long Seek(this StreamReader reader, long offset, SeekOrigin origin)
    {
        var position = reader.BaseStream.Seek(offset, origin);
        reader.DiscardBufferedData();
        return position;
    }
}

/*
 * Turns a block-framed message back into a plain read-only stream. Read copies payload from the
 * shared Block buffer. When the current block is used up, it calls ReadBlock, which reads the next
 * header and then exactly the length that header states. Full-size NominalLength blocks continue
 * the message, and a SpecifiedLength block is the last one. Once that last block is drained, Read
 * stops early and returns 0 on every later call. Disposing closes the reader, and then the base
 * class disposes the synchronization releaser.
 */
using System;
using System.IO;
using System.Text;

namespace Torritix.Obviria.ServiceModel.Channels;

internal sealed class InputMessageStream : MessageStream
{
    private readonly BinaryReader _Reader;

    /// <summary>
    /// Starts as the default header (Undefined, length 0) with BlockIndex 0, so the first Read sees
    /// an exhausted block and loads one.
    /// </summary>
    private BlockHeader _BlockHeader;

    public override bool CanRead => _Reader.BaseStream.CanRead;

    public override bool CanWrite => false;

    public override Stream BaseStream => _Reader.BaseStream;

    public InputMessageStream(
        MessageSynchronizationReleaser synchronizationReleaser, Stream stream, bool leaveOpen = false,
        int blockSize = DEFAULT_BLOCK_SIZE)
        : base(synchronizationReleaser, blockSize)
    {
        _Reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _Reader.Dispose();
        }

        base.Dispose(disposing);
    }

    public override void Flush() => throw new NotSupportedException("The stream is input stream and cannot flush");

    public override int Read(byte[] buffer, int offset, int count)
    {
        var readCount = 0;

        while (count > 0)
        {
            if (BlockIndex == _BlockHeader.Length)
            {
                switch (_BlockHeader.Type)
                {
                    case BlockType.Undefined:
                    case BlockType.NominalLength:
                        ReadBlock(_Reader);
                        break;
                    // Neither the header nor BlockIndex is changed here, so each later Read
                    // returns 0 at once.
                    case BlockType.SpecifiedLength:
                        return readCount; // If this was the specified length block, then all of the data has been read

                    default:
                        throw new InvalidMessageException($"Invalid message block type {_BlockHeader.Type}");
                }
            }

            // Example: with 4096-byte blocks, BlockIndex 4000 and count 200, 96 bytes are copied
            // here; then the next block is loaded and the other 104 bytes come from it.
            var available = _BlockHeader.Length - BlockIndex;
            var toRead = Math.Min(count, available);

            Array.Copy(Block, BlockIndex, buffer, offset, toRead);

            BlockIndex += toRead;
            count -= toRead;
            offset += toRead;
            readCount += toRead;
        }

        return readCount;
    }

    public override void Write(byte[] buffer, int offset, int count) =>
        throw new NotSupportedException("The stream is input stream and cannot write");

    /// <summary>
    /// A short read from the underlying stream is retried; reaching its end before the block is complete throws.
    /// </summary>
    private void ReadBlock(BinaryReader reader)
    {
        var blockHeader = BlockHeader.Read(reader, Block.Length);
        var readCount = 0;
        int chunk;
        while (readCount < blockHeader.Length &&
               (chunk = reader.Read(Block, readCount, blockHeader.Length - readCount)) > 0)
        {
            readCount += chunk;
        }
        if (readCount != blockHeader.Length)
        {
            throw new InvalidMessageException(
                $"Expected message block length {blockHeader.Length} does not match actually read amount of data {readCount}");
        }

        _BlockHeader = blockHeader;
        BlockIndex = 0;

        // Position counts payload bytes loaded into Block; it counts neither header bytes nor the
        // bytes Read has already returned.
        InnerPosition += readCount;
    }
}

using System;
using System.IO;
using System.Text;

namespace Torritix.Obviria.ServiceModel.Channels;

internal sealed class OutputMessageStream : MessageStream
{
    private readonly BinaryWriter _Writer;

    private bool _EndBlockWritten;

    public override bool CanRead => false;

    public override bool CanWrite => _Writer.BaseStream.CanWrite;

    public override Stream BaseStream => _Writer.BaseStream;

    public OutputMessageStream(
        MessageSynchronizationReleaser synchronizationReleaser, Stream stream, bool leaveOpen = false,
        int blockSize = DEFAULT_BLOCK_SIZE)
        : base(synchronizationReleaser, blockSize)
    {
        _Writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _Writer.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Writes any pending partial block as a specified-length block, which the reader treats as the
    /// end of the message; when the last block sent was full, that block is empty.
    /// </summary>
    public override void Flush() => WriteBlock(_Writer);

    public override int Read(byte[] buffer, int offset, int count) =>
        throw new NotSupportedException("The stream is output stream and cannot read");

    public override void Write(byte[] buffer, int offset, int count)
    {
        var totalBlockCount = Block.Length;
        while (count > 0)
        {
            var available = totalBlockCount - BlockIndex;

            var toWrite = Math.Min(count, available);
            Array.Copy(buffer, offset, Block, BlockIndex, toWrite);

            BlockIndex += toWrite;
            count -= toWrite;
            offset += toWrite;

            // A full buffer is sent at once as a nominal block with no length field.
            if (BlockIndex == totalBlockCount)
            {
                WriteBlock(_Writer);
            }
        }
    }

    private void WriteBlock(BinaryWriter writer)
    {
        // Nothing is written when no bytes are pending and the end block is already out, so
        // repeated Flush calls add no empty blocks.
        if (BlockIndex > 0 || !_EndBlockWritten)
        {
            var blockHeader = new BlockHeader(BlockIndex, Block.Length);
            blockHeader.Write(writer);
            writer.Write(Block, 0, BlockIndex);

            InnerPosition += BlockIndex;

            BlockIndex = 0;
            _EndBlockWritten = blockHeader.Type == BlockType.SpecifiedLength;
        }
    }
}

/*
 * Base for the one-way, non-seekable streams that carry a message as a series of blocks in a
 * fixed-size buffer. On the wire, each block is a type byte, then an Int32 length for
 * SpecifiedLength blocks only, then the payload. A NominalLength block always fills the whole
 * buffer, while a shorter SpecifiedLength block ends the message. Subclasses share Block,
 * BlockIndex and InnerPosition. Disposing releases the optional synchronization releaser after the
 * base Stream has disposed.
 */
using System;
using System.IO;

namespace Torritix.Obviria.ServiceModel.Channels;

internal abstract class MessageStream : Stream
{
    protected const int DEFAULT_BLOCK_SIZE = 4096;

    private readonly MessageSynchronizationReleaser? _SynchronizationReleaser;

    protected enum BlockType : byte
    {
        Undefined,
        NominalLength,
        SpecifiedLength,
    }

    public abstract Stream BaseStream { get; }

    public sealed override bool CanSeek => false;

    public sealed override long Length =>
        throw new NotSupportedException("Message stream length cannot be determined until it is fully transmitted");

    public sealed override long Position
    {
        get => InnerPosition;
        set => throw new NotSupportedException("Message stream position cannot be changed");
    }

    /// <summary>
    /// Reader and writer must use the same size, because a NominalLength header carries no length
    /// and is read as Block.Length bytes.
    /// </summary>
    protected byte[] Block { get; }

    protected int BlockIndex { get; set; }

    protected long InnerPosition { get; set; }

    protected MessageStream(
        MessageSynchronizationReleaser? synchronizationReleaser = null, int blockSize = DEFAULT_BLOCK_SIZE)
    {
        _SynchronizationReleaser = synchronizationReleaser;

        Block = new byte[blockSize];
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            _SynchronizationReleaser?.Dispose();
        }
    }

    public sealed override long Seek(long offset, SeekOrigin origin) =>
        throw new NotSupportedException("The stream is unidirectional");

    public sealed override void SetLength(long value) =>
        throw new NotSupportedException("The stream length cannot be changed");

    protected struct BlockHeader
    {
        public BlockType Type { get; }

        public int Length { get; }

        public BlockHeader(int blockLength, int totalBlockLength)
        {
            // Example with 4096-byte blocks: length 100 gives SpecifiedLength and 4096 gives
            // NominalLength; a length of 0 is also SpecifiedLength.
            Type = blockLength < totalBlockLength ? BlockType.SpecifiedLength : BlockType.NominalLength;
            Length = blockLength;
        }

        public void Write(BinaryWriter writer)
        {
            // BinaryWriter writes the Int32 little-endian, so the header takes 1 byte for
            // NominalLength and 5 bytes for SpecifiedLength.
            writer.Write((byte)Type);
            if (Type == BlockType.SpecifiedLength)
            {
                writer.Write(Length);
            }
        }

        public override string ToString() => $"{Type}: {Length}";

        public static BlockHeader Read(BinaryReader reader, int totalBlockLength)
        {
            int length;
            var blockType = (BlockType)reader.ReadByte();
            switch (blockType)
            {
                case BlockType.NominalLength:
                    length = totalBlockLength;
                    break;
                case BlockType.SpecifiedLength:
                    length = reader.ReadInt32();
                    break;

                default:
                    throw new InvalidMessageException($"Invalid message block type {blockType}");
            }

            // The type is recomputed from the length, so a SpecifiedLength header whose length
            // equals totalBlockLength comes back as NominalLength.
            return new BlockHeader(length, totalBlockLength);
        }
    }
}

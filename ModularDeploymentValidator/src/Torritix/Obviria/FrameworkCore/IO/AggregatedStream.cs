using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.IO
{
  /// <summary>
  /// Stream to concatenate multiple streams into one continuous stream
  /// </summary>
  /// <remarks>
  /// This class does not take ownership of the streams added to it by default unless the user is specifically
  /// required to dispose of provided streams
  /// </remarks>
  public class AggregatedStream : System.IO.Stream
  {
    private readonly List<ListItem> _StreamList;
    /// <summary>
    /// Index of the stream currently being read. It only moves forward during reads; seeking resets
    /// it.
    /// </summary>
    private int _StreamIndex;
    private long _Position;


    class ListItem
    {
      /// <summary>
      /// Represents a stream
      /// </summary>
      public System.IO.Stream Stream { get; set; }
      /// <summary>
      /// Delegates whether to dispose of a stream when this instance is disposed
      /// </summary>
      public bool Dispose { get; set; }
    }

    /// <summary>
    /// Initializes a new instance of AggregatedStream
    /// </summary>
    public AggregatedStream()
    {
      _StreamList = new List<ListItem>();
    }

    /// <summary>
    /// Disposes the stream (Streams added by calling the Add method are disposed if the value of the second argument is true)
    /// </summary>
    /// <param name="disposing">Determines whether to dispose of the instance</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        foreach (var item in _StreamList)
        {
          if (item.Dispose)
          {
            item.Stream.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Adds a stream to this instance
    /// </summary>
    /// <param name="objStream">Stream to add</param>
    /// <param name="bDispose">If true, the stream will be disposed of when this instance is disposed</param>
    public void Add(System.IO.Stream objStream, bool bDispose = true)
    {
      _StreamList.Add(new ListItem() { Stream = objStream, Dispose = bDispose });
    }

    /// <summary>
    /// Throws a NotSupportedExcpetion since this is a read-only stream and there's no underlying buffer to flush
    /// </summary>
    public override void Flush()
    {
      throw new NotSupportedException("Aggregated stream is read-only stream and there is nothing to flush");
    }

    /// <summary>
    /// Reads from the underlying streams
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
      int bytesRead = 0;
      bool fMoveToNextStream;

      do
      {
        // A short read from a stream before the last one reads that stream again; only a read
        // returning nothing moves on to the next stream.
        int bytesToRead = _StreamList[_StreamIndex].Stream.Read(buffer, offset, count);
        _Position += bytesToRead;

        // The last stream never advances the index, so a short read there is returned as is. With
        // no streams added, this indexing throws.
        if (bytesToRead < count && _StreamIndex < _StreamList.Count - 1)
        {
          bytesRead += bytesToRead;
          offset += bytesToRead;
          count -= bytesToRead;

          if (bytesToRead == 0)
            ++_StreamIndex;
          fMoveToNextStream = true;
        }
        else
        {
          bytesRead += bytesToRead;
          offset += bytesToRead;
          fMoveToNextStream = false;
        }
      }
      while (fMoveToNextStream);

      return bytesRead;
    }

    /// <summary>
    /// Seek to a position into this aggregated stream
    /// </summary>
    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
      if (CanSeek)
      {
        switch (origin)
        {
          case System.IO.SeekOrigin.Current:
            SetPosition(_Position + offset);
            break;
          case System.IO.SeekOrigin.Begin:
            SetPosition(offset);
            break;
          case System.IO.SeekOrigin.End:
            // Length is recomputed from every stream on each call.
            SetPosition(Length + offset);
            break;
          default:
            throw new ArgumentOutOfRangeException("origin");
        }
        return _Position;
      }
      else
      {
        throw new NotSupportedException("Seek is not supported because at least one of the aggregated streams does not support seek");
      }

    }

    /// <summary>
    /// Sets the current position
    /// </summary>
    private void SetPosition(long lPosition)
    {
      if (lPosition < 0)
      {
        throw new IndexOutOfRangeException("Position is out of range");
      }

      int nStreamIndex = 0;
      long lStreamSeekPosition = 0;

      foreach (var element in _StreamList)
      {
        // A position exactly on a boundary selects the start of the next stream, or the end of the
        // last one.
        if (lStreamSeekPosition == lPosition)
          break;

        lStreamSeekPosition += element.Stream.Length;
        if (lStreamSeekPosition > lPosition)
        {
          break;
        }

        ++nStreamIndex;
      }

      if (lStreamSeekPosition >= lPosition)
      {
        // The start offset of the chosen stream within the aggregate. For example, with lengths 10
        // and 5 and position 12, the sum is 15, the start is 15 − 5 = 10, and the inner position
        // is 2.
        bool fAtEnd = nStreamIndex == _StreamList.Count && nStreamIndex > 0;
        if (fAtEnd)
          --nStreamIndex;
        long lStreamStart = lStreamSeekPosition == lPosition && !fAtEnd ? lStreamSeekPosition : lStreamSeekPosition - _StreamList[nStreamIndex].Stream.Length;
        _StreamList[nStreamIndex].Stream.Position = lPosition - lStreamStart;
        for (int i = nStreamIndex + 1; i < _StreamList.Count; ++i)
          _StreamList[i].Stream.Position = 0;
        _StreamIndex = nStreamIndex;
        _Position = lPosition;
      }
      else
      {
        // Positions past the total length throw rather than being clamped.
        throw new IndexOutOfRangeException("Position is out of range");
      }
    }

    /// <summary>
    /// This is a read-only stream, this case a NotSupportedException
    /// </summary>
    public override void SetLength(long value)
    {
      throw new NotSupportedException("Length cannot be set. It is a sum of the aggregated streams' length");
    }

    /// <summary>
    /// Writes to the underlying streams
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException("Aggregated stream is read-only stream");
    }


    /// <summary>
    /// Delegates whether the streams are readable
    /// </summary>
    public override bool CanRead => true;


    /// <summary>
    /// Delagates whether the streams are seekable
    /// </summary>
    public override bool CanSeek => _StreamList.All(item => item.Stream.CanSeek);


    /// <summary>
    /// Delagates whether the streams are writable (always false to make this a read-only stream)
    /// </summary>
    public override bool CanWrite => false;


    /// <summary>
    /// Delegates the total number of bytes in all aggregated streams
    /// </summary>
    public override long Length => _StreamList.Aggregate(0L, (length, item) => length + item.Stream.Length);


    /// <summary>
    /// Delegates the current position in this stream.
    /// </summary>
    public override long Position
    {
      get => _Position;
      set => SetPosition(value);
    }
  }
}

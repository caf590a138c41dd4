/*
 * Adapts a BinaryReader to BasicReader: the base gets the reader's underlying stream for
 * repositioning, Read returns the reader's next character or -1, and disposal closes the reader
 * unless leaveOpen.
 */
using System.IO;

namespace Torritix.Obviria.FrameworkCore.IO
{
  public sealed class BasicBinaryReader : BasicReader
  {
    private readonly BinaryReader _Reader;
    private readonly bool _LeaveOpen;

    public BasicBinaryReader(BinaryReader reader, bool leaveOpen = false) : base(reader.BaseStream)
    {
      _Reader = reader;
      _LeaveOpen = leaveOpen;
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      if (disposing && !_LeaveOpen)
      {
        _Reader.Dispose();
      }
    }


    public override int Read()
    {
      return _Reader.Read();
    }
  }
}

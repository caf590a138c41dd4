using System.IO;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.IO
{
  public abstract class BasicReader : System.IDisposable
  {
    private readonly Stream _BaseStream;

    // ReSharper disable once MemberCanBeProtected.Global
    public abstract int Read();

    protected BasicReader(Stream baseStream)
    {
      _BaseStream = baseStream;
    }

    ~BasicReader()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Reads the stream until a sequence of characters is found
    /// </summary>
    /// <param name="value">Sequence of characters to find</param>
    /// <param name="inclusive">Delegates whether the sequence of characters will be returned</param>
    public string ReadUntil(string value, bool inclusive)
    {
      int positionIndex = 0;
      // A ring of stream positions taken before each character, with one slot per marker
      // character.
      long[] positionArray = new long[value.Length];

      #region --- Local Methods ---
      void StorePosition()
      {
        positionArray[positionIndex] = _BaseStream.Position;
        // Once the ring has wrapped, the next slot holds the position taken value.Length
        // characters back, which is where the match begins.
        positionIndex = ++positionIndex % value.Length;
      }
      #endregion

      var searchProvider = new KmpStringSearch(value);
      var objStringBuilder = new StringBuilder();

      // Store the initial position as fallback
      StorePosition();

      for (int data; (data = Read()) >= 0;)
      {
        var objChar = (char)data;

        objStringBuilder.Append(objChar);
        if (searchProvider.IsMatch(objChar))
        {
          int length = objStringBuilder.Length;

          if (!inclusive)
          {
            // In exclusive mode the stream is moved back to where the marker starts, so the next
            // read sees the marker again. This relies on each character being read as one byte, so
            // BaseStream.Position tracks characters. An empty value would break the modulo
            // arithmetic.
            _BaseStream.Position = positionArray[positionIndex];
            length -= value.Length;
          }

          return objStringBuilder.ToString(0, length);
        }

        StorePosition();
      }

      // At the end of the stream without a match, everything read is returned and the position is
      // left at the end.
      return objStringBuilder.ToString();
    }

    protected virtual void Dispose(bool disposing)
    {
      // Subclass implementation
    }
  }
}

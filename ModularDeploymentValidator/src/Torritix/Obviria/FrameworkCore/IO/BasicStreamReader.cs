namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.IO;

    /// <summary>
    /// Adapts a StreamReader to BasicReader; the base gets the reader's underlying stream while
    /// character reads go through the reader, so its decoding and buffering apply.
    /// </summary>
    public sealed class BasicStreamReader : BasicReader
    {
        private readonly StreamReader _Reader;
        private readonly Boolean _LeaveOpen;

        /// <summary>
        /// Initializes a new instance of <see cref="BasicStreamReader"/> class using a provided file stream
        /// </summary>
        /// <param name="reader">reader to extend (assumed to be a valid)</param>
        /// <param name="leaveOpen">indicates whether to leave the reader open when it's disposed</param>
        public BasicStreamReader(StreamReader reader, Boolean leaveOpen = false)
            : base(reader.BaseStream)
        {
            _Reader = reader;
            _LeaveOpen = leaveOpen;
        }

        protected override void Dispose(Boolean disposing)
        {
            // The base is disposed first; the wrapped reader is disposed only when disposing and
            // not asked to stay open.
            base.Dispose(disposing);

            if (disposing && !_LeaveOpen)
            {
                _Reader.Dispose();
            }
        }

        /// <summary>
        /// Reads the next character from the input stream and advances the character position.
        /// </summary>
        /// <returns>The next character from the input stream, or -1 if no more characters are available.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        public override Int32 Read()
        {
            return _Reader.Read();
        }
    }
}

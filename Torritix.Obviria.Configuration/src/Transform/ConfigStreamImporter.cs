/*
 * Abstract importer reading items from an input stream; Read returns one ImportItem per call or
 * null, and the base disposes the stream on explicit Dispose unless leaveOpen was set.
 */
using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    public abstract class ConfigStreamImporter : IConfigImporter
    {
        public abstract ImportItem? Read();

        public Stream Stream { get; }

        protected ConfigStreamImporter(Stream inStream, bool leaveOpen = false)
        {
            _LeaveOpen = leaveOpen;
            Stream = inStream;
        }
        #region IDisposable implementation
        ~ConfigStreamImporter()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Finalization skips the stream, since disposing=false comes only from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_LeaveOpen)
            {
                Stream.Dispose();
            }
        }
        #endregion

        #region Data members
        private readonly bool _LeaveOpen;
        #endregion Data members
    }
}

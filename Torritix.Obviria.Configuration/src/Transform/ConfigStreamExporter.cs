/*
 * Abstract exporter bound to an output stream: derived classes receive Start, nested
 * EnterScope/Add/ExitScope calls and Finish, while this base controls how long the stream lives.
 */
using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    public abstract class ConfigStreamExporter : IConfigExporter
    {
        public abstract void Start();
        public abstract void EnterScope(string scopeName);
        public abstract void Add(string propertyName, Type valueType, object? propertyValue, bool isDefault, ConfigMetadata? configMetadata);
        public abstract void ExitScope(string scopeName);
        public abstract void Finish();

        public Stream Stream { get; }

        protected ConfigStreamExporter(Stream outStream, bool leaveOpen = false)
        {
            _LeaveOpen = leaveOpen;
            Stream = outStream;
        }

        #region IDisposable implementation

        ~ConfigStreamExporter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The stream is disposed only on an explicit Dispose and only when leaveOpen was false;
        /// the finalizer path leaves it alone. Overrides must call this base.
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

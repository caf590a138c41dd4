using System.IO;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the stream reader
    /// </summary>
    public static class System_IO_StreamReader
    {
        /// <summary>
        /// Read a character asynchronously from the base stream.
        /// </summary>
        /// <param name="objThis">The given stream to perform the operatoin on</param>
        public static Task<int> ReadAsync(this StreamReader objThis)
        {
            char[] btarrBuffer = new char[1];
            // This overload does not pass a scheduler, so the continuation uses
            // TaskScheduler.Current.
            return objThis.ReadAsync(btarrBuffer, 0, 1).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    throw System_Exception.ReThrow(task.Exception.Flatten().InnerException);
                }

                // Zero characters read means end of stream, which gives -1 like StreamReader.Read.
                return task.Result > 0 ? btarrBuffer[0] : -1;
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        public static string ReadUntil(this StreamReader reader, string value, bool inclusive)
        {
            using (var wrapper = new FrameworkCore.IO.BasicStreamReader(reader, true))
            {
                return wrapper.ReadUntil(value, inclusive);
            }
        }
    }
}

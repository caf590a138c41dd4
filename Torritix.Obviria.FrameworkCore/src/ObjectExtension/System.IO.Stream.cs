using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the stream
    /// </summary>
    public static class System_IO_Stream
    {
        /// <summary>
        /// Check if the given stream A is equal to the stream B and return true if 
        /// equal, false otherwise
        /// </summary>
        /// <param name="objStreamA">The first stream</param>
        /// <param name="objStreamB">The second object the compare against</param>
        public static bool EqualTo(this Stream objStreamA, Stream objStreamB)
        {
            // The readers are never disposed, so the streams stay open. Comparing decoded
            // characters means streams whose bytes differ only by a byte-order mark or encoding
            // can still compare equal.
            StreamReader srStreamA = new StreamReader(objStreamA);
            StreamReader srStreamB = new StreamReader(objStreamB);

            int iCharA;
            int iCharB;

            // Reading stops at the end of A, and then B is read once more to make sure B has
            // nothing left.
            while ((iCharA = srStreamA.Read()) > -1)
            {
                iCharB = srStreamB.Read();
                if (iCharA != iCharB)
                {
                    return false;
                }
            }

            iCharB = srStreamB.Read();

            return iCharA == iCharB;
        }

        /// <summary>
        /// Read a byte asynchronously from the base stream.
        /// </summary>
        /// <param name="objStream">The given stream to perform the operation on</param>
        public static Task<int> ReadByteAsync(this Stream objStream)
        {
            return objStream.ReadByteAsync(CancellationToken.None);
        }

        /// <summary>
        /// Read a byte asynchronously from the base stream.
        /// </summary>
        /// <param name="objStream">The given stream to perform the operation on</param>
        /// <param name="sCancellationToken">A cancellation token for cancelling task</param>
        public static Task<int> ReadByteAsync(this Stream objStream, CancellationToken sCancellationToken)
        {
            byte[] btarrBuffer = new byte[1];
            // The buffer is captured by the continuation, so a fresh array per call keeps
            // concurrent reads from clashing.
            return objStream.ReadAsync(btarrBuffer, 0, 1, sCancellationToken).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    // The first inner exception is rethrown so callers do not see an
                    // AggregateException wrapper.
                    throw System_Exception.ReThrow(task.Exception.Flatten().InnerException);
                }

                // A read of zero bytes means end of stream and returns -1, the same as
                // Stream.ReadByte.
                return task.Result > 0 ? btarrBuffer[0] : -1;
            }, sCancellationToken, TaskContinuationOptions.LazyCancellation | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// Write a byte asynchronously to the base stream.
        /// </summary>
        /// <param name="objStream">The given stream to perform the operation on</param>
        /// <param name="btValue">The given value to write to the stream</param>
        public static Task WriteByteAsync(this Stream objStream, byte btValue)
        {
            return objStream.WriteByteAsync(btValue, CancellationToken.None);
        }

        /// <summary>
        /// Write a byte asynchronously to the base stream.
        /// </summary>
        /// <param name="objStream">The given stream to perform the operation on</param>
        /// <param name="btValue">The given value to write to the stream</param>
        /// <param name="sCancellationToken">A cancellation token for cancelling task</param>
        public static Task WriteByteAsync(this Stream objStream, byte btValue, CancellationToken sCancellationToken)
        {
            byte[] btarrBuffer = new byte[] { btValue };
            return objStream.WriteAsync(btarrBuffer, 0, 1, sCancellationToken);
        }

        /// <summary>
        /// Extensions converts the memory stream into a string. If the stream can be seeked then the 
        /// position is saved and then restored.
        /// </summary>
        /// <param name="objStream">The stream to convert</param>
        /// <param name="objEncoding">The encoding to use (defaults to UTF8)</param>
        /// <param name="bDispose">Indicates if the stream should be disposed (defaults to false)</param>
        /// <returns>The string read from the stream</returns>
        public static string AsString(this Stream objStream, Encoding objEncoding = null, bool bDispose = false)
        {
            if (objStream.CanSeek)
            {
                // Save the original position
                var iOriginalPosition = objStream.Position;

                // Reset the position to the begin of the strea,
                objStream.Position = 0;

                // Open a stream reader
                using (var objReader = new StreamReader(objStream, objEncoding ?? Encoding.UTF8, true, 4096, !bDispose))
                {
                    var strResult = objReader.ReadToEnd();

                    // Reset the position to the original position
                    objStream.Position = iOriginalPosition;

                    return strResult;
                }
            }
            else
            {
                throw new InvalidOperationException("Unable to safely convert the stream content into a string when the stream does not support seeking");
            }
        }
    }
}

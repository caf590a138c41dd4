using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.TechHub.Transmission
{
    internal class FileSystemUtility
    {
        internal virtual async Task FileDeleteAsync(string path, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Up to 20 retries 500 ms apart, so a locked file gets about 10 seconds before the
            // 21st IOException is rethrown. A missing path returns at once without error.
            int retryCount = 0;

            // If the file is being used by other processes, there will be 
            // an IOException thrown and the delete will be retried.
            // The retry loop will be terminated when the file is deleted
            // successfully or Exceeding max retry count.
            while (File.Exists(path))
            {
                try
                {
                    // Cancellation is observed before each attempt and during the wait, surfacing
                    // as OperationCanceledException rather than IOException.
                    await Task.Run(() => File.Delete(path), ct).ConfigureAwait(false);
                    break;
                }
                catch (IOException)
                {
                    if (++retryCount > 20)
                    {
                        throw;
                    }

                    //Wait 500ms before redo the progress.
                    await Task.Delay(500, ct).ConfigureAwait(false);
                }
            }
        }
    }
}

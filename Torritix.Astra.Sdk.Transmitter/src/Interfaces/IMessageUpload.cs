/*
 * Contract for sending a message or uploading a file, given client configuration plus application
 * and event profiles. Both operations run asynchronously, accept a cancellation token and return
 * an UploadResult.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    public interface IMessageUpload
    {
        Task<UploadResult> UploadMessageAsync(Message message, ClientConfiguration configuration,ApplicationProfile appProfile, EventProfile eventProfile, CancellationToken token);
        Task<UploadResult> UploadFileAsync(FileUploadMessage message, ClientConfiguration configuration,ApplicationProfile appProfile, EventProfile eventProfile, CancellationToken token);

    }
}

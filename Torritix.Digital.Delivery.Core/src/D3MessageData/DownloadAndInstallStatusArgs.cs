/*
 * Serializable status payload for one item: its Id, download progress percentage, retry count,
 * whether an auto-download is running, and the combined download-and-install state.
 */
using System;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    [Serializable]
    public class DownloadAndInstallStatusArgs
    {
        public Guid Id { get; set; }
        public double ProgressPercentage { get; set; }
        public int DownloadRetries { get; set; }
        public bool IsAutoDownloadInProgress { get; set; }
        public DownloadAndInstallStatus Status { get; set; }
    }
}

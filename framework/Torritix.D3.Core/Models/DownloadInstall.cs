namespace Torritix.D3.Core.Models
{
    /// <summary>A file transfer of an entitlement (MessageId), run by a transfer job.</summary>
    public class Download : Entity
    {
        public string MessageId { get; set; }
        public string Url { get; set; }
        public string BitsJobId { get; set; }
        public DownloadStatus Status { get; set; }
        public int DownloadProgress { get; set; }
        public int DownloadRetries { get; set; }
        public string LocalLocation { get; set; }
        public bool DFUpdated { get; set; }
    }

    /// <summary>The install of a downloaded entitlement (MessageId).</summary>
    public class Install : Entity
    {
        public string MessageId { get; set; }
        public InstallStatus Status { get; set; }
        public int InstallProgress { get; set; }
    }
}

/*
 * Carries the progress of one file download: which item (Id), the percentage done, the retry
 * count, its DownloadStatus and the source URL. Besides the default and field-by-field
 * constructors, a copy constructor duplicates another instance's five properties. Serialization is
 * hand-written through ISerializable: GetObjectData writes each property under a fixed string key,
 * and the protected constructor reads the same keys back, so the two lists must stay in step.
 * ToString renders the same five properties as labelled lines.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    [Serializable]
    public class DownloadProgress : ISerializable
    {
        /// <summary>
        /// Copies all five properties one by one; a null source throws NullReferenceException on
        /// the first read.
        /// </summary>
        public DownloadProgress(DownloadProgress source)
        {
            this.Id = source.Id;
            this.Progress = source.Progress;
            this.Retries = source.Retries;
            this.Status = source.Status;
            this.FileUrl = source.FileUrl;
        }

        /// <summary>
        /// Progress and Retries stay 0, Status stays 0 (DownloadStatus.Unknown) and FileUrl stays
        /// null.
        /// </summary>
        public DownloadProgress()
        {
            this.Id = Guid.Empty;
        }

        public DownloadProgress(Guid id, int progress, int retries, DownloadStatus status, string fileUrl)
        {
            this.Id = id;
            this.Progress = progress;
            this.Retries = retries;
            this.Status = status;
            this.FileUrl = fileUrl;
        }

        public Guid Id { get; set; }
        public int Progress { get; set; }
        public int Retries { get; set; }
        public DownloadStatus Status { get; set; }
        public string FileUrl { get; set; }

        protected DownloadProgress(SerializationInfo info, StreamingContext context)
        {
            this.Id = (Guid)info.GetValue("Id", typeof(Guid));
            this.Progress = (int)info.GetValue("Progress", typeof(int));
            this.Retries = (int)info.GetValue("Retries", typeof(int));
            this.Status = (DownloadStatus)info.GetValue("Status", typeof(DownloadStatus));
            this.FileUrl = (string)info.GetValue("FileUrl", typeof(string));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.Id);
            info.AddValue("Progress", this.Progress);
            info.AddValue("Retries", this.Retries);
            info.AddValue("Status", this.Status);
            info.AddValue("FileUrl", this.FileUrl);
        }



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DownloadProgress:");
            sb.AppendLine($"{nameof(Id)}           : {Id}");
            sb.AppendLine($"{nameof(Progress)}        : {Progress}");
            sb.AppendLine($"{nameof(Retries)}        : {Retries}");
            sb.AppendLine($"{nameof(Status)}         : {Status}");
            sb.AppendLine($"{nameof(FileUrl)}         : {FileUrl}");

            return sb.ToString();
        }
    }
}

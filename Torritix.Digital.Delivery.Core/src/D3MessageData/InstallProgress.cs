/*
 * Carries the install progress of one item: its Id, a Progress number and an InstallStatus. It
 * follows the same pattern as DownloadProgress, without retries or URL, and serializes by hand
 * through ISerializable, with GetObjectData and the protected constructor sharing the keys "Id",
 * "Progress" and "Status". ToString prints the three values as labelled lines.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    [Serializable]
    public class InstallProgress : ISerializable
    {
        /// <summary>
        /// Id is already Guid.Empty from its initializer; Progress is 0 and Status is 0, which is
        /// InstallStatus.Unknown.
        /// </summary>
        public InstallProgress()
        {
            this.Id = Guid.Empty;
        }
        public InstallProgress(Guid id, int progress, InstallStatus status)
        {
            this.Id = id;
            this.Progress = progress;
            this.Status = status;
        }

        public Guid Id { get; set; } = Guid.Empty;
        public int Progress { get; set; }
        public InstallStatus Status { get; set; }

        /// <summary>
        /// The property initializers run first, then these reads replace all three values.
        /// </summary>
        protected InstallProgress(SerializationInfo info, StreamingContext context)
        {
            this.Id = (Guid)info.GetValue("Id", typeof(Guid));
            this.Progress = (int)info.GetValue("Progress", typeof(int));
            this.Status = (InstallStatus)info.GetValue("Status", typeof(InstallStatus));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.Id);
            info.AddValue("Progress", this.Progress);
            info.AddValue("Status", this.Status);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("InstallProgress:");
            sb.AppendLine($"{nameof(Id)}           : {Id}");
            sb.AppendLine($"{nameof(Progress)}        : {Progress}");
            sb.AppendLine($"{nameof(Status)}         : {Status}");

            return sb.ToString();
        }

    }
}

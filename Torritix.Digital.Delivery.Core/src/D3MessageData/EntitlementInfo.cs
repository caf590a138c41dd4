/*
 * Describes one entitlement: its Id, title, icon path, link, license key, Progress and
 * EntitlementStatus. Property initializers set empty strings, Guid.Empty and Progress -1 before
 * any constructor body runs, so an instance built with the three-argument constructor keeps those
 * defaults for its other fields. Serialization is hand-written through ISerializable:
 * GetObjectData and the protected constructor use the same seven keys, and a key added to one must
 * be added to the other.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    [Serializable]
    public class EntitlementInfo : ISerializable
    {
        public Guid Id { get; set; } = Guid.Empty;
        public string AppTitle { get; set; } = string.Empty;
        public string AppIconPath { get; set; } = string.Empty;
        public string LinkUrl { get; set; } = string.Empty;
        public string LicenseKey { get; set; } = string.Empty;
        /// <summary>
        /// Starts at -1, not 0, so a fresh instance can be told apart from one whose progress was
        /// set to zero.
        /// </summary>
        public int Progress { get; set; } = -1;



        public EntitlementInfo()
        {

        }

        public EntitlementInfo(Guid id, string appTitle, string appIconPath)
        {
            this.Id = id;
            this.AppTitle = appTitle;
            this.AppIconPath = appIconPath;
        }

        /// <summary>
        /// Has no initializer, so it starts as 0, which is EntitlementStatus.None.
        /// </summary>
        public EntitlementStatus Status { get; set; }

        /// <summary>
        /// Runs after the property initializers and overwrites every one of them, so a string that
        /// was serialized as null comes back as null rather than string.Empty.
        /// </summary>
        protected EntitlementInfo(SerializationInfo info, StreamingContext context)
        {
            this.Id = (Guid)info.GetValue("Id", typeof(Guid));
            this.AppTitle = (string)info.GetValue("AppTitle", typeof(string));
            this.LicenseKey = (string)info.GetValue("LicenseKey", typeof(string));
            this.Status = (EntitlementStatus)info.GetValue("Status", typeof(EntitlementStatus));
            this.AppIconPath = (string)info.GetValue("AppIconPath", typeof(string));
            this.LinkUrl = (string)info.GetValue("LinkUrl", typeof(string));
            this.Progress = (int)info.GetValue("Progress", typeof(int));

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.Id);
            info.AddValue("AppTitle", this.AppTitle);
            info.AddValue("LicenseKey", this.LicenseKey);
            info.AddValue("Status", this.Status);
            info.AddValue("AppIconPath", this.AppIconPath);
            info.AddValue("LinkUrl", this.LinkUrl);
            info.AddValue("Progress", this.Progress);


        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("EntitlementInfo:");
            sb.AppendLine($"{nameof(Id)}           : {Id}");
            sb.AppendLine($"{nameof(AppTitle)}         : {AppTitle}");
            sb.AppendLine($"{nameof(LicenseKey)}         : {LicenseKey}");
            sb.AppendLine($"{nameof(Status)}         : {Status}");
            sb.AppendLine($"{nameof(AppIconPath)}        : {AppIconPath}");
            sb.AppendLine($"{nameof(LinkUrl)}         : {LinkUrl}");
            sb.AppendLine($"{nameof(Progress)}         : {Progress}");

            return sb.ToString();
        }

    }

}

namespace Torritix.UUE.VideoPlugin.Core.Models
{
    /// <summary>
    /// Monitor Detail class
    /// </summary>
    public class MonitorDetails
    {
        /// <summary>
        /// Friendly Name of the Monitor
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Instance Path of the Monitor
        /// </summary>
        public string InstancePath { get; set; }
    }
}

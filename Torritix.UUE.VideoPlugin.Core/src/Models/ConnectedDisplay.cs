namespace Torritix.UUE.VideoPlugin.Core.Models
{
    /// <summary>
    /// Connected Display Class
    /// </summary>
    public class ConnectedDisplay
    {
        /// <summary>
        /// Plain backing fields with no checks, so any id or name is accepted.
        /// </summary>
        private int _id;
        private string _name;

        /// <summary>
        /// Display id
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Display name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Determines whether Device is duplicated.
        /// </summary>
        public bool IsDeviceDuplicated { get; set; }
    }
}

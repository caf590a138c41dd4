using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The application that asks for updates; two are the same when name, version and interactivity are.
    /// </summary>
    [DataContract]
    public class ApplicationInfo
    {
        public ApplicationInfo(string name, string version, bool isInteractive)
        {
            Name = name;
            Version = version;
            IsInteractive = isInteractive;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Version { get; private set; }

        [DataMember]
        public bool IsInteractive { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ApplicationInfo other && Name == other.Name && Version == other.Version && IsInteractive == other.IsInteractive;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Version ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(ApplicationInfo left, ApplicationInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ApplicationInfo left, ApplicationInfo right)
        {
            return !Equals(left, right);
        }
    }
}

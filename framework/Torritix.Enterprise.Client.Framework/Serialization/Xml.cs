using System.IO;
using System.Xml.Serialization;

namespace Torritix.Enterprise.Client.Framework.Serialization
{
    /// <summary>
    /// Reads and writes objects as XML files (XmlSerializer).
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// The object in <paramref name="file"/>, or default when the file is not there.
        /// </summary>
        public static T Deserialize<T>(FileInfo file)
        {
            if (!file.Exists)
            {
                return default;
            }

            using (FileStream stream = file.OpenRead())
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Serialize<T>(T value, FileInfo file)
        {
            file.Directory?.Create();
            using (FileStream stream = file.Create())
            {
                new XmlSerializer(value.GetType()).Serialize(stream, value);
            }
        }
    }
}

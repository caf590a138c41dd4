using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// Writes a toast or overlay model as the data-contract XML the systray's toast converter reads back
    /// (the adaptive children as known types).
    /// </summary>
    public class ToastConverter
    {
        private static readonly Type[] KnownTypes = { typeof(ToastAdaptiveProgressBar), typeof(ToastAdaptiveGroup), typeof(ToastAdaptiveText), typeof(ToastAdaptiveImage) };

        public string ToastToXml(ActionCenterNotificationModel notification) => Serialize(notification);

        public string OverlayToXml(DialogNotificationModel notification) => Serialize(notification);

        private static string Serialize<T>(T notification)
        {
            var serializer = new DataContractSerializer(typeof(T), KnownTypes);
            using var writer = new StringWriter();
            using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(xmlWriter, notification);
            }

            return writer.ToString();
        }
    }
}

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>The device the data comes from.</summary>
    public class DeviceProfile
    {
        public string? Model { get; set; }

        public string? ServiceTag { get; set; }

        public string? Manufacturer { get; set; }

        public OsProfile? OsProfile { get; set; }

        public string? DeviceActiveID { get; set; }
    }

    /// <summary>The device's operating system.</summary>
    public class OsProfile
    {
        public string? OobeDate { get; set; }

        public string? OsLanguage { get; set; }

        public string? ReleaseId { get; set; }

        public string? OsVersion { get; set; }

        public int GeoId { get; set; }
    }

    /// <summary>The application that sends the data.</summary>
    public class ApplicationProfile
    {
        public string? ApplicationId { get; set; }

        public string? SourceVersion { get; set; }

        public string? SourceAgent { get; set; }

        public Dictionary<string, string>? AppMetadata { get; set; }
    }

    /// <summary>The event a message or file belongs to.</summary>
    public class EventProfile
    {
        public string? CollectingVersion { get; set; }

        public string? CollectingAgent { get; set; }

        public string? EventDateTime { get; set; }

        public string? TelemetryID { get; set; }

        public string? RequestId { get; set; }

        public string? TransmitterAgent { get; set; }

        public string? TransmitterVersion { get; set; }
    }
}

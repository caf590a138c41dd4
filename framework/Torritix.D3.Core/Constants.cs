using System;
using System.IO;

namespace Torritix.D3.Core.Constants
{
    public static class File
    {
        public const string ManufacturerName = "Torritix";
        public const string AppName = "D3";

        /// <summary>The D3 data folder (%ProgramData%\Torritix\D3).</summary>
        public static string D3Path { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ManufacturerName, AppName);

        /// <summary>Where downloads and icons go; callers append file names directly, so it ends with a separator.</summary>
        public static string DownloadsPath { get; } = Path.Combine(D3Path, "Downloads") + Path.DirectorySeparatorChar;

        /// <summary>The client database's folder and file type: the database is SqlitePath + name + SqliteFileType.</summary>
        public static string SqlitePath { get; } = D3Path + Path.DirectorySeparatorChar;
        public const string SqliteFileType = ".sqlite";

        public static string DefaultCirrusIcon { get; } = Path.Combine(AppContext.BaseDirectory, "default.png");
    }

    public static class DownloadSettings
    {
        public const int MaxDownloadRetries = 3;
    }

    public static class LocalSettings
    {
        public const string WindowsServiceName = "TorritixD3Service";
    }

    public static class MessageSync
    {
        /// <summary>The message field naming the D3 version an update message brings.</summary>
        public const string UpdateD3ApplicationVersionAttributeKey = "UpdateD3ApplicationVersion";
    }
}

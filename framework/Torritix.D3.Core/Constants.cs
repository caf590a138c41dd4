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

        public static string DefaultCirrusIcon { get; } = Path.Combine(AppContext.BaseDirectory, "default.png");
    }
}

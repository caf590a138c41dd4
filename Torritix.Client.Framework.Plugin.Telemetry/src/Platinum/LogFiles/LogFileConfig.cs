/*
 * Settings for LogFileProvider: the backup-copy folder, the folder for .event records, and
 * Platinum settings.
 */
using System.IO;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles
{
    internal class LogFileConfig
    {
        public DirectoryInfo BackupPath { get; set; }
        public DirectoryInfo EventsPath { get; set; }
        public PlatinumConfig Platinum { get; set; }
    }
}

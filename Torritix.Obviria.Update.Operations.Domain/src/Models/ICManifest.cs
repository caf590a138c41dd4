using System.Collections.Generic;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// The inventory collector's manifest (ICManifest.json): its version and release type, where its files are
    /// served, the full collector (RootIC), the differences file and each core file.
    /// </summary>
    public class ICManifest
    {
        public string ManifestVersion { get; set; }

        public ReleaseType ReleaseType { get; set; }

        public string BaseLocation { get; set; }

        /// <summary>The collector's folder, relative to the temporary folder.</summary>
        public string RootDir { get; set; }

        /// <summary>The collector's program, relative to <see cref="RootDir"/>.</summary>
        public string HostExePath { get; set; }

        public CoreFile RootIC { get; set; }

        public CoreFile ICFilesDiff { get; set; }

        public List<CoreFile> CoreFiles { get; set; } = new List<CoreFile>();
    }

    /// <summary>One file of the collector: where it is served and installed, its size, hashes and what changes for it.</summary>
    public class CoreFile
    {
        public string FileName { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public long Size { get; set; }

        public Dictionary<HashType, string> FileHash { get; set; } = new Dictionary<HashType, string>();

        public FileStatus FileStatus { get; set; }
    }

    public enum ReleaseType
    {
        Functional,
        Metadata,
        Security
    }

    public enum FileStatus
    {
        NoChange,
        NewlyAdded,
        Modified,
        ToBeDeleted
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The result of an applicability scan: the applicable, up-to-date and failed packages, and what went wrong
    /// on the way (scan flags, catalogs that could not be used, diagnostic messages).
    /// </summary>
    [DataContract]
    public class ExtendedApplicableUpdatesData
    {
        [Flags]
        public enum AuxiliaryScanCodes : long
        {
            None = 0,
            FallbackPathUsed = 1L << 0,
            CatalogFailedOver = 1L << 1,
            CatalogOpenFail = 1L << 2,
            CatalogOverride = 1L << 3,
            CatalogDownloadFailed = 1L << 4,
            SystemIdNotFound = 1L << 5,
            NoSecureSoftwareComponents = 1L << 6,
            NoStrongHashingAlgorithm = 1L << 7,
            BKCComponentNotSecure = 1L << 8,
            BKCMissingRequiredComponent = 1L << 9,
            ErrorInCatalogExceptionClientExitException = 1L << 10,
            ErrorInCustomReleaseCatalogDataBaseLocation = 1L << 11,
            ErrorInCustomReleaseCatalogDataMirror = 1L << 12,
            PdkIndexCatalogDownloadFailed = 1L << 13,
            PdkIndexCatalogExtractFailed = 1L << 14,
            PdkSystemCatalogDownloadFailed = 1L << 15,
            PkDSystemCatalogExtractFailed = 1L << 16,
            PrecedenceCatalogDownloadFailed = 1L << 17,
            PrecedenceCatalogExtractionFailed = 1L << 18
        }

        [DataMember]
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; } = new List<TorritixUpdatePackageInfo>();

        [DataMember]
        public List<TorritixUpdatePackageInfo> UpToDateUpdates { get; set; } = new List<TorritixUpdatePackageInfo>();

        [DataMember]
        public List<TorritixUpdatePackageInfo> FailedUpdates { get; set; } = new List<TorritixUpdatePackageInfo>();

        [DataMember]
        public AuxiliaryScanCodes ScanAuxiliaryFlags { get; set; }

        [DataMember]
        public List<string> FailedCatalogs { get; set; } = new List<string>();

        [DataMember]
        public List<string> DiagnosticMessages { get; set; } = new List<string>();

        /// <summary>The scan reads the previous (N-1) index catalog instead of the current one.</summary>
        [DataMember]
        public bool UseNMinusOneIndexCatalog { get; set; }

        public bool GetNMinusOneIndexCatalogInfo()
        {
            return UseNMinusOneIndexCatalog;
        }

        public void SetScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            ScanAuxiliaryFlags |= flags;
        }

        public void ClearScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            ScanAuxiliaryFlags &= ~flags;
        }

        public void AddFailedCatalog(string catalog)
        {
            FailedCatalogs.Add(catalog);
        }

        public void AddDiagnosticMessage(string message)
        {
            DiagnosticMessages.Add(message);
        }

        public void AddUpToDateTorritixUpdatePackageInfo(TorritixUpdatePackageInfo package)
        {
            UpToDateUpdates.Add(package);
        }

        public void AddFailedTorritixUpdatePackageInfo(TorritixUpdatePackageInfo package)
        {
            FailedUpdates.Add(package);
        }
    }
}

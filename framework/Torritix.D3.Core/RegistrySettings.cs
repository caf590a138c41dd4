namespace Torritix.D3.Core
{
    /// <summary>Names of the D3 values kept under HKLM\SOFTWARE\Torritix\D3.</summary>
    public static class RegistrySettings
    {
        public const string SWAForceEntitlementCheck = "SWAForceEntitlementCheck";
        public const string SWAGuidanceCheckComplete = "SWAGuidanceCheckComplete";
        public const string OobeCompleteDate = "OobeCompleteDate";
        public const string EntitlementCheckComplete = "EntitlementCheckComplete";
        public const string DatabaseUpgrade = "DatabaseUpgrade";
        public const string D3HasEntitlementsToShow = "D3HasEntitlementsToShow";
        public const string D3AutoDownloadStatus = "D3AutoDownloadStatus";
    }
}

namespace Torritix.D3.Core
{
    /// <summary>Names of the D3 values kept under HKLM\SOFTWARE\Torritix\D3.</summary>
    public static class RegistrySettings
    {
        public const string SWAForceEntitlementCheck = "SWAForceEntitlementCheck";
        public const string SWAGuidanceCheckComplete = "SWAGuidanceCheckComplete";
        public const string OobeCompleteDate = "OobeCompleteDate";
    }
}

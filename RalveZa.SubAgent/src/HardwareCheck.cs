using TorvoRia;

namespace RalveZa.SubAgent
{
    /// <summary>
    /// RalveZa runs on the product lines PlatformInfo knows: a system whose model maps to no line is unsupported.
    /// </summary>
    internal static class HardwareCheck
    {
        public static bool IsSupportRalveZa()
        {
            return PlatformInfo.GetSystemInfo(out _, out string productName, out _)
                && PlatformInfo.ConvertToModelID(productName, out _) != SystemModel.Unknown;
        }
    }
}

namespace TorvoRia
{
    /// <summary>
    /// Product lines a model name maps to (see PlatformInfo.ConvertToModelID).
    /// </summary>
    public enum SystemModel
    {
        Unknown,
        TorritixChromebooks,
        TorritixLaptops,
        TorritixDesktops,
        TorritixProLaptops,
        TorritixProDesktops,
        TorritixProMaxLaptops,
        TorritixProMaxDesktops,
        TorritixProRuggedLaptops,
        TorritixPremiumLaptops
    }
}

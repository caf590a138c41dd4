namespace Torritix.UUE.CoreCommon
{
    public static class LoggerConstants
    {
        public const string SystrayPopupPluginName = "SystrayPopupPlugin";
        public const string SystrayPopupViewModelName = "SystrayPopupViewModel";
    }
}

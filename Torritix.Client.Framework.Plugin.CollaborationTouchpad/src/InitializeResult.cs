namespace RalveZa.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// How the plugin's touchpad initialisation ended.
    /// </summary>
    internal enum InitializeResult
    {
        Unknown,
        Success,
        BiosNotSupported,
        NoCTP,
        Failed,
    }
}

namespace Torritix.Client.Framework.Enums
{
    /// <summary>
    /// The level of a log line.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Error with a message and the text of what went wrong (the systray plugins pass exception.ToString()).
    /// </summary>
    public static class LogExtensions
    {
        public static void Error(this ILog log, string message, string details) => log.Error($"{message} {details}");
    }
}

namespace Torritix.Obviria.Logger.Log4NetLib.Appender
{
    /// <summary>
    /// The log4net file appender, base of this assembly's rolling appender (its locking models are log4net's).
    /// </summary>
    public class FileAppender : log4net.Appender.FileAppender
    {
    }
}

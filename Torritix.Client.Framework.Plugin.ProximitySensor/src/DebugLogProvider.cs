using System.IO;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    /// <summary>
    /// The presence-detection debug trace (switched by RalveZa\Logs\UpdTracing): while started, the plugin's
    /// log events down to Debug go to their own file.
    /// </summary>
    internal sealed class DebugLogProvider
    {
        private readonly string _Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ProximitySensor.Debug.log");
        private FileAppender _Appender;

        public void Start()
        {
            if (_Appender != null)
            {
                return;
            }

            _Appender = new FileAppender { File = _Path, AppendToFile = true, Threshold = Level.Debug, Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline") };
            _Appender.ActivateOptions();
            Root.AddAppender(_Appender);
        }

        /// <param name="close">Closes the file too, so it can be read or removed.</param>
        public void Stop(bool close)
        {
            if (_Appender == null)
            {
                return;
            }

            Root.RemoveAppender(_Appender);
            if (close)
            {
                _Appender.Close();
            }

            _Appender = null;
        }

        /// <summary>
        /// Ends the trace and removes its file.
        /// </summary>
        public void Delete()
        {
            Stop(true);
            if (File.Exists(_Path))
            {
                File.Delete(_Path);
            }
        }

        private static Logger Root => ((Hierarchy)log4net.LogManager.GetRepository(typeof(DebugLogProvider).Assembly)).Root;
    }
}

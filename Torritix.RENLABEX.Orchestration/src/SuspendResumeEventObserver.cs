using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Passes each suspend or resume event item on to the callback and ignores completion and error
    /// signals.
    /// </summary>
    internal class SuspendResumeEventObserver : IObserver<DatatypeStreamingArg>
    {
        private Func<IDatatypeItem, bool> _action;
        private IDtpLog? _log = DtpLog.Create("SuspendResumeEventObserver");

        public SuspendResumeEventObserver(Func<IDatatypeItem, bool> action)
        {
            _action = action;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnNext(DatatypeStreamingArg value)
        {
            try
            {
                // Exceptions from the callback are logged and swallowed so that one failure does
                // not propagate back into the event source.
                foreach (var item in value.Data)
                {
                    _action.Invoke(item);
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex, "Received an exception while invoking the action.");
            }
        }
    }
}

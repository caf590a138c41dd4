namespace Torritix.UUE.CoreCommon.Annunciator
{
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;

    /// <summary>Interface for client annunciator service.</summary>
    public interface IClientAnnunciatorService
    {
        /// <summary>Initializes the given console.</summary>
        ///
        /// <param name="console">The console.</param>
        /// <param name="log">    The log.</param>
        void Initialize(IConsole console, ILog log);
    }
}

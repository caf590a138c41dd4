using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins
{
    /// <summary>Samples the running processes' performance counters, module details and traced network bytes.</summary>
    public interface IProcessInformationRetriever
    {
        void Activate();

        void Deactivate();

        /// <summary>Starts the traced network byte counts over.</summary>
        void ResetNetworkCounterData();

        List<ProcessInformation> GetAllProcessInformation();
    }
}

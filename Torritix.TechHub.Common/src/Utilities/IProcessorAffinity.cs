using Torritix.TechHub.Common.Utilities.Logging;
using Windows.Win32.System.SystemInformation;

namespace Torritix.TechHub.Common.Utilities
{
    /// <summary>DataType for the processor affinity detail of system. </summary>
    public interface IProcessorAffinity
    {
        /// <summary>
        /// Gets a unsigned integer value representing the numeric id of the socket.
        /// For example, on a 2 socket system, the valid core it is 0 or 1. The value is not unique across packages 
        /// where the first package will always be ID 0 and the second package ID is a non-zero value.
        /// If there is only one package in the system, all threads will have the same package ID of 0.
        /// </summary>
        public uint SocketId { get; }

        /// <summary>Gets value of core id corresponding to the processor.</summary>
        public string CoreId { get; }

        /// <summary>Gets value of threadid corresponding to the cpu.</summary>
        public uint ThreadId { get; }

        /// <summary>
        /// Run a function on a specific processor core.
        /// </summary>
        /// <param name="action">The code to be executed.</param>
        public void Run(Action action);
    }
}

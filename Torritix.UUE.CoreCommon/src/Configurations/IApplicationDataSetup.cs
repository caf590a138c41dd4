namespace Torritix.UUE.CoreCommon.Configurations
{
    /// <summary>
    /// Interface for application data setup.
    /// </summary>
    public interface IApplicationDataSetup
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();
    }
}

namespace Torritix.UUE.CoreCommon.Configurations
{
    /// <summary>
    /// The interface IConfigFile.
    /// </summary>
    /// <typeparam name="T">The type of configuration based.</typeparam>
    public interface IConfigFile<T> where T : ConfigurationBase
    {
        /// <summary>
        /// Configures the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        void Configure(string fileName);
    }
}

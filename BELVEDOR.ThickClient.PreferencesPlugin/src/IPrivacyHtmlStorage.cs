/// <summary>
/// This manages the HTML Page navigated by the button on the harvesting of data
/// </summary>
namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// The <see cref="IPrivacyHtmlStorage"/>
    /// </summary>
    public interface IPrivacyHtmlStorage
    {
        /// <summary>
        /// Gets if the file is locked and prevents us from making further modifications.
        /// </summary>
        bool Locked { get; }

        /// <summary>
        /// Gets the full file path to the HTML file.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Attempt to write the HTML fille to teh system if nothing else has been created.
        /// </summary>
        /// <param name="desiredPath">The string containing a desired path to </param>
        /// <returns>The full path to the file</returns>
        string Write(string desiredPath);

        /// <summary>
        /// The method should free any resources such as files it created in the destructor
        /// </summary>
        void Cleanup();
    }
}

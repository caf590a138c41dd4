using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Defines a settings file.
    /// </summary>
    /// ------------------------------------------------------------------------
    public sealed class Settings : Config<Settings>
    {
        /// ------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
        /// ------------------------------------------------------------------------
        public Settings()
        {
        }
    }
}

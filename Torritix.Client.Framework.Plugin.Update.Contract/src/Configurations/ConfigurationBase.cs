using System;

namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// Base for configuration types; ConfigurationFile needs a public parameterless constructor on
    /// the subclass.
    /// </summary>
    public abstract class ConfigurationBase
    {
        /// <summary>
        /// Returns the internal class type used for configuration management
        /// </summary>
        /// <returns></returns>
        public abstract Type GetInternalConfigurationType();
    }
}

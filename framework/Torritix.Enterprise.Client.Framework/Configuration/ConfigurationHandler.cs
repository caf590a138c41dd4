using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Configuration
{
    /// <summary>
    /// The configuration class a plugin keeps its OEM configuration in.
    /// </summary>
    public interface IConfigurationHandler
    {
        Type ConfigType { get; }
    }

    public class ConfigurationHandler<T> : IConfigurationHandler where T : IConfig, new()
    {
        public Type ConfigType => typeof(T);
    }
}

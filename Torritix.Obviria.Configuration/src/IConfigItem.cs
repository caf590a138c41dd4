/*
 * Describes an internal configuration item that pairs a value with its metadata, reachable both as
 * properties and as get and set methods.
 */
namespace Torritix.Obviria.Configuration
{
    internal interface IConfigItem
    {
        IConfigValue Value { get; set; }

        ConfigMetadata Metadata { get; set; }

        IConfigValue GetValue();

        object SetValue(IConfigValue value);

        ConfigMetadata GetMetadata();

        object SetMetadata(ConfigMetadata metadata);
    }
}

/*
 * Describes an internal named configuration property that reports its value type, reads, sets and
 * resets its value, and reads and sets its metadata.
 */
using IO = System.IO;


namespace Torritix.Obviria.Configuration
{
    internal interface IConfigProperty
    {
        string Name { get; }

        System.Type GetValueType();

        IConfigValue GetValue();

        object SetValue(object value);

        object ResetValue();

        ConfigMetadata GetMetadata();

        object SetMetadata(ConfigMetadata metadata);
    }
}

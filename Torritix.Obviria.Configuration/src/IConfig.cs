/*
 * Defines a configuration contract whose only member is a read-only name override string.
 */
namespace Torritix.Obviria.Configuration
{
    using IO = System.IO;


    public interface IConfig
    {
        string NameOverride { get; }
    }
}

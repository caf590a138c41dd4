/*
 * Pairs a value with a nullable default flag; ValueGist names both cases.
 */
namespace Torritix.Obviria.Configuration
{
    internal interface IConfigValue
    {
        object Value { get; }

        bool? IsDefault { get; }
    }

    internal enum ValueGist
    {
        Default,
        Custom,
    }
}

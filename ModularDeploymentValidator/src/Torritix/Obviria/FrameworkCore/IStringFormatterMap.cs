/*
 * Read-only lookup of an object by name; no setter exists.
 */
namespace Torritix.Obviria.FrameworkCore
{
    public interface IStringFormatterMap
    {
        object this[string strName] { get; }
    }
}

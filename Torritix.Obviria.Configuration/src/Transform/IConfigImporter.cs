/*
 * Supplies configuration for import, one ImportItem per Read call.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    public interface IConfigImporter
    {
        ImportItem Read();
    }
}

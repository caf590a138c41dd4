/*
 * Abstract base for the items an importer's Read returns, each reporting whether it is valid.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    public abstract class ImportItem
    {
        public abstract bool IsValid { get; }
    }
}

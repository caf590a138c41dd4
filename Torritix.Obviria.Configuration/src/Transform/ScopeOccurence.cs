/*
 * Tells whether a scope event marks its beginning or its ending.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    public enum ScopeOccurence
    {
        Beginning,
        Ending,
    }
}

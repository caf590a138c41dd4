/*
 * Empty public class; it declares no members and holds no state.
 */
namespace Torritix.Obviria.Configuration
{
    public class ReadOnlyPropertyResult
    {
    }
}

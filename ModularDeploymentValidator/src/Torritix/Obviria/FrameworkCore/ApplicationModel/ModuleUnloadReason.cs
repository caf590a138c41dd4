/*
 * Names the two reasons handed to an embedded module's Unload.
 */
namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public enum ModuleUnloadReason
    {
        Stop,
        Shutdown
    }
}

/*
 * Declares a nested delegate type for parameterless methods that return nothing.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor
    {
        public delegate void OnActivatedHandler();
    }
}

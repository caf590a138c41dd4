/*
 * Exposes a read-only loading flag and an optional, nullable description for a service-loading
 * view.
 */
namespace Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.Interfaces
{
    public interface IServiceLoadingViewModel
    {
        public bool IsLoading { get; }

        public string? Description { get; }
    }
}

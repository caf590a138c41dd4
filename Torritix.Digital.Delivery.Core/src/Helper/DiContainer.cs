/*
 * Exposes two CommunityToolkit.Mvvm Ioc containers: the static Default, created on first access
 * and kept in _instance, and the MSIoc field, which refers to the toolkit's own Ioc.Default. They
 * are separate instances, so services registered in one cannot be resolved through the other.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Digital.Delivery.Core.Helper
{
    [ExcludeFromCodeCoverage]
    public class DiContainer
    {
        static CommunityToolkit.Mvvm.DependencyInjection.Ioc _instance;
        public static CommunityToolkit.Mvvm.DependencyInjection.Ioc Default
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommunityToolkit.Mvvm.DependencyInjection.Ioc();
                }
                return _instance;
            }
        }
        public CommunityToolkit.Mvvm.DependencyInjection.Ioc MSIoc = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default;
    }
}

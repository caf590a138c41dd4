/*
 * None is the zero value, so an unset field of this type reads as None.
 */
namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public enum AppInfoConfigChoice
    {
        None,
        Uwp,
        Win32Installable,
        Win32HybridWithWebUi,
    }
}

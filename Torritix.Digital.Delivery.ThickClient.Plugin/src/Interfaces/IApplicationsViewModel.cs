namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;

/// <summary>The view model of the applications page (ApplicationsView).</summary>
public interface IApplicationsViewModel
{
}

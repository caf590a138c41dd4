/*
 * An empty view model that satisfies IApplicationsViewModel and adds nothing beyond
 * ObservableObject's property-change notification support.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels;

public class ApplicationsViewModel : ObservableObject, IApplicationsViewModel
{
}

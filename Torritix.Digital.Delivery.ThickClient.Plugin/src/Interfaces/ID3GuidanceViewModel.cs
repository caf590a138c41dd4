/*
 * Describes the guidance view model: a settable entitlement Guid, title texts, grouped guidance
 * items in an ObservableCollection, and Visibility flags for the progress bar and the guidance
 * content, all settable.
 */
using Torritix.Digital.Delivery.ThickClient.Plugin.DataMod;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public interface ID3GuidanceViewModel
    {
        public ICommand LoadedCommand { get; set; }
        public Guid EntitlementId { get; set; }
        public string AppTitle { get; set; }
        public string GroupListTitle { get; set; }
        public Visibility ProgressBarVisible { get; set; }
        public Visibility GuidanceVisible { get; set; }
        public ObservableCollection<GuidanceGroup> GuidanceGroups { get; set; }
    }
}

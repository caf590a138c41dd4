/*
 * Describes the view model behind the entitlement list: WPF commands for load, unload and expander
 * events, actions on single entitlements, Visibility flags for the list, progress, failure, empty
 * and install-all states, and the bound collection of SoftwareEntitlement items.
 */
using Torritix.Digital.Delivery.ThickClient.Plugin.DataMod;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public interface ID3EntitlementViewModel
    {
        ColorThemeType? CurrentTheme { get; }
        ICommand LoadedCommand { get; set; }
        ICommand UnLoadedCommand { get; set; }
        ICommand EntitlementExpanderExpandedCommand { get; }
        ICommand EntitlementExpanderCollapsedCommand { get; }
        ICommand GuidanceExpanderExpandedCommand { get; }
        ICommand GuidanceExpanderCollapsedCommand { get; }
        /// <summary>
        /// Each action names its target entitlement by Guid, and ShowRedeem also takes a url.
        /// </summary>
        void ShowGuidance(Guid id);
        void Install(Guid id);
        void Pause(Guid id);
        void Resume(Guid id);
        void ShowRedeem(string url, Guid id);
        void Reinstall(Guid id);
        void Cancel(Guid id);
        Visibility EntitlementListVisible { get; }
        Visibility ProgressVisible { get; }
        Visibility AppListsVisible { get; }
        Visibility FailureMsgVisible { get; }
        Visibility NoAppMsgVisible { get; }
        Visibility InstallAllButtonVisible { get; }
        /// <summary>
        /// Has a setter, so the whole collection may be replaced as well as changed in place.
        /// </summary>
        ObservableCollection<SoftwareEntitlement> Entitlements { get; set; }
    }
}

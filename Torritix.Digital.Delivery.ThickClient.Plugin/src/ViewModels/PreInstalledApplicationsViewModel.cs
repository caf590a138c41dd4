using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using System.Collections.Generic;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels
{
    /// <summary>
    /// View model for the preinstalled applications screen
    /// </summary>
    public class PreInstalledApplicationsViewModel : ObservableObject, IPreInstalledApplicationsViewModel
    {
        private List<IAppInfo> _appInfoList;
        /// <summary>
        /// Initializes a new instance of the <see cref="PreInstalledApplicationsViewModel"/> class.
        /// </summary>
        /// <param name="appManager">The IAppManager instance.</param>
        public PreInstalledApplicationsViewModel(IAppManager appManager)
        {
            // A null manager yields an empty list, so the bound view always has a non-null list to
            // show.
            if (appManager != null)
            {
                _appInfoList = appManager.GetAppInfos();
            }
            else
            {
                _appInfoList = new List<IAppInfo>();
            }
        }
        /// <summary>
        /// App information of the preinstalled software.
        /// </summary>
        public List<IAppInfo> SoftwareInfoList 
        { 
            get => _appInfoList; 
            // The setter raises a change only when a different list instance is assigned; adding
            // to the existing list raises nothing.
            set => SetProperty(ref _appInfoList, value);
        }
    }
}

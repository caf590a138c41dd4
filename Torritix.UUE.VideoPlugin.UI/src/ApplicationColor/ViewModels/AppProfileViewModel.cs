/*
 * Represents one application's entry in an editable color profile list, holding the app name and
 * its selected mode. A combo box selection change sends the current mode to the application color
 * service. The remove command deletes the profile from the service and from the monitor
 * repository, notifies the service, and then takes this entry out of the list it was given. The
 * modes offered for selection come from a collection passed in by the caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.ApplicationColor.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Torritix.UUE.VideoPlugin.UI.ApplicationColor.ViewModels
{
	public class AppProfileViewModel : ObservableObject, IAppProfileViewModel
	{
		#region "Fields"
		private ColorProfileMode _mode;
		/// <summary>
		/// List that holds this entry. Remove takes this item out of it, and nothing is removed if
		/// the list is null.
		/// </summary>
		private ObservableCollection<AppProfileViewModel> _list;
		private ObservableCollection<ColorProfileMode> _availableModes;

		private readonly IApplicationColorService _service;
		private readonly IMonitorRepository _monitorRepository;
		private readonly ILog _log;
		#endregion

		#region "Properties"
		public AppProfileViewModel(ObservableCollection<AppProfileViewModel> appList, IApplicationColorService applicationColorService, IMonitorRepository monitorRepository, ILog log, string appName, ColorProfileMode coloProfileMode, ObservableCollection<ColorProfileMode> colorProfileModes)
		{
			_service = applicationColorService;
			_monitorRepository = monitorRepository;
			_log = log;

			AvailableModes = colorProfileModes;
			_list = appList;
			Name = appName;
			Mode = coloProfileMode;
			RemoveCommand = new RelayCommand(Remove);
		}

		public string Id { get; set; }


		public string Name { get; set; }

		public ColorProfileMode Mode
		{
			get => _mode;
			set
			{
				// A value equal to the current mode is not stored, so choosing the same mode again
				// raises no change notification.
				if (value != _mode)
				{
					SetProperty(ref _mode, value);
				}
			}
		}

		public ObservableCollection<ColorProfileMode>? AvailableModes
		{
			get => _availableModes;
			set => SetProperty(ref _availableModes, value);
		}

		public RelayCommand RemoveCommand { get; private set; }
		#endregion

		#region "Private Methods"
		private void Remove()
		{
			// The profile and its stored setting data are removed before the service callback runs
			// and before this entry leaves the list. The repository result is only logged, so the
			// entry is removed from the list whatever that result is.
			_service.RemoveAppProfile(Name);
			var res = _monitorRepository.RemoveSettingData(Name);
			_log.Info($"RemoveSettingData [{Name}] [{res}]");
			_service.RemoveApplicationCallback(this, EventArgs.Empty);
			_list?.Remove(this);
		}
		#endregion

		#region "Event Handler"

		[ExcludeFromCodeCoverage]
		public void AppComobBoxSelectionChanged(object sender, RoutedEventArgs e)
		{
			_log.Info("ApplicationColorViewModel AppComobBoxSelectionChanged");
			// The service is updated only when a mode is set.
			if (Mode != null)
			{
				_service.UpdateAppProfile(Name, Mode);
			}
		}
		#endregion

		#region "Public Methods"

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return string.Empty;
		}
		#endregion

	}
}

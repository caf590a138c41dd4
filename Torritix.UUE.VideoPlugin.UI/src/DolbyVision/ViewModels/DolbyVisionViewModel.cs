/*
 * Loads the Dolby Vision modes in the background and exposes them sorted by name, with one marked
 * selected and its description shown; SetModeCommand switches modes. A switch asks the service
 * first. Only when that succeeds are the Selected flags and description updated and the key pushed
 * to the monitor repository as a display setting.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Interfaces;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Languages;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Model;
using Torritix.UUE.VideoPlugin.UI.Configurations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.UUE.VideoPlugin.UI.DolbyVision.ViewModels
{
    public class DolbyVisionViewModel : ObservableObject, IDolbyVisionViewModel
    {
        private readonly IDolbyVisionService _dvService;
        /// <summary>
        /// These are the mode keys, and each value in the service's mode list must be one of them,
        /// because it indexes _nameForTranslationList.
        /// </summary>
        public const string DV_BRIGHT_MODE = "Bright";
        public const string DV_DARK_MODE = "Dark";
        public const string DV_VIVID_MODE = "Vivid";

        private ObservableCollection<DolbyModeViewModel> _modes = new();
        private string _dolbyModeText = "";
        /// <summary>
        /// Maps each mode key to its display name, which equals the key, and to a localized
        /// description read from Resources when this object is built.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _nameForTranslationList = new()
        {
            {DV_BRIGHT_MODE, new Dictionary<string, string>(){ { "name",DV_BRIGHT_MODE }, {"description", Resources.Bright_Mode_Desc} } },
            {DV_DARK_MODE, new Dictionary<string, string>(){ { "name",DV_DARK_MODE }, {"description", Resources.Dark_Mode_Desc} } },
            {DV_VIVID_MODE, new Dictionary<string, string>(){ { "name",DV_VIVID_MODE }, {"description", Resources.Vivid_Mode_Desc} } },
        };

        public string DolbyModeText
        {
            get => _dolbyModeText;
            set => SetProperty(ref _dolbyModeText, value);
        }
        private string _dolbyModeDescriptionText = "";

        public string DolbyModeDescriptionText
        {
            get => _dolbyModeDescriptionText;
            set => SetProperty(ref _dolbyModeDescriptionText, value);
        }

        public ObservableCollection<DolbyModeViewModel> Modes
        {
            get => _modes;
            set => SetProperty(ref _modes, value);
        }

        private bool _isLoading;
        private bool _showList;
        private readonly IVideoConfiguration _configuration;
        private readonly IMonitorRepository _monitorRepository;

        public bool ShowList
        {
            get => _showList;
            set => SetProperty(ref _showList, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// Reads and writes the configuration directly, and raises a change notice on every set,
        /// even when the value is unchanged.
        /// </summary>
        public bool DolbyVisionExpanded
        {
            get => _configuration.DolbyVisionExpanded;
            set
            {
                _configuration.DolbyVisionExpanded = value;
                OnPropertyChanged(nameof(DolbyVisionExpanded));
            }
        }


        public DolbyVisionViewModel(IDolbyVisionService dolbyVisionService, IVideoConfiguration configuration, IMonitorRepository monitorRepository)
        {
            _dvService = dolbyVisionService ?? throw new ArgumentNullException(nameof(dolbyVisionService));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _monitorRepository = monitorRepository ?? throw new ArgumentNullException(nameof(monitorRepository));
            SetModeCommand = new RelayCommand<string>(SetDolbyMode);

            // Loading runs on a pool thread, so the constructor returns before Modes is filled,
            // and the list starts empty.
            Task.Run(async () =>
            {
                Torritix.UUE.VideoPlugin.Core.Models.DolbyVisionData? data = await _dvService.GetDataAsync();
                if (data is not null)
                {
                    // selected is a 1-based position in data.Modes, and a fresh installation
                    // always selects the second entry.
                    var selected = _configuration.FreshInstallation ? 2 : data.SelectedMode;
                    // Selected compares ++i, the 1-based index, with selected before sorting. For
                    // Modes Vivid, Dark, Bright and selected 2, Dark is selected, and after
                    // OrderBy on Name the list reads Bright, Dark, Vivid.
                    IOrderedEnumerable<DolbyModeViewModel> items = data.Modes.Select((value, i) => new DolbyModeViewModel
                    {
                        Key = value,
                        Description = _nameForTranslationList[value]["description"],                        
                        Name = _nameForTranslationList[value]["name"],
                        Selected = (++i == selected),
                    }).OrderBy(x => x.Name);
                    Modes = new(items);
                }
                // This also runs when data is null. First throws InvalidOperationException when no
                // mode is selected, for example when selected lies outside 1 to the number of
                // modes.
                DolbyModeDescriptionText = Modes.Where(x => x.Selected).Select(x => x.Description).First();             
            });
        }

        /// <summary>
        /// Handles SetModeCommand. A null key does nothing, and a failed service call leaves the
        /// selection and description unchanged.
        /// </summary>
        public async void SetDolbyMode(string? key)
        {
            if (key is null)
                return;
            var success = await _dvService.SetSelectedModeAsync(key);
            if (success)
            {
                foreach (DolbyModeViewModel mode in Modes)
                {
                    // Name equals Key for every mode built here, so the mode that becomes selected
                    // is also the one whose description is shown and pushed.
                    mode.Selected = mode.Name == key;
                    if(mode.Key == key)
                    {
                        DolbyModeDescriptionText = mode.Description;
                        PushDolbySettingData(mode.Key);
                    }
                }
            }
        }

        private void PushDolbySettingData(string mode)
        {
            // Sends the chosen key under the setting name dolbyVisionMode to the display group as
            // a persistent, unlocked, visible setting.
            var updateSettings = new SettingData()
            {
                Name = "dolbyVisionMode",
                Value = mode,
                Source = SettingSource.Persistant,
                Locked = false,
                Visible = true
            };
            _monitorRepository.PushSettingData(updateSettings, "display");
        }

        public RelayCommand<string> SetModeCommand { get; }
    }
}

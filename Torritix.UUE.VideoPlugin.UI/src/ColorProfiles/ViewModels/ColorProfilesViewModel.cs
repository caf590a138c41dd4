/*
 * Shows and applies colour profile modes for each connected display in a WPF view model. The
 * constructor loads profiles through the colour profile service, picks a display, builds sorted
 * mode view models from the service's per-display mode lists, and pushes HDR and mode state to the
 * monitor repository. User actions flow through the service and then refresh Modes, Features and
 * the per-display current-mode map: these are the commands, the combo box handlers and slider
 * changes. Service callbacks and VideoPayload messages refresh the same state. Reset-needed flags
 * on modes are persisted in the configuration as a semicolon-joined id list, and a skip flag stops
 * the preset combo box handler from reapplying a mode that code has just selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.VideoPlugin.Core;
using static Torritix.UUE.VideoPlugin.Core.ColorProfileWin32;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.ColorProfiles.Interfaces;
using Torritix.UUE.VideoPlugin.UI.Configurations;
using Torritix.UUE.VideoPlugin.UI.Helpers.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.UUE.VideoPlugin.UI.ColorProfiles.ViewModels
{
    /// <summary>
    /// Derives from ObservableRecipient, so setting IsActive to true calls OnActivated, which
    /// registers the VideoPayload handler with the messenger.
    /// </summary>
    public class ColorProfilesViewModel :
    ObservableRecipient,
    IColorProfilesViewModel
    {
        #region private members

        private readonly IColorProfileService _colorProfileService;
        private readonly IApplicationColorService _applicationColorService;
        private readonly IMonitorRepository _monitorRepository;
        private readonly ILog _log;
        private ColorProfileModeViewModel _selectedMode;
        private readonly IVideoConfiguration _configuration;
        /// <summary>
        /// Backs MultipleDeviceConnected, not a collapse setting of its own; it starts true, like
        /// singleDeviceConnected, until the constructor sets both from the display count.
        /// </summary>
        private bool collapseDeviceSelection = true;
        private bool singleDeviceConnected = true;
        private bool isModeSelectionExecuted;
        private bool isHDROn;
        /// <summary>
        /// Set to true when code changes SelectedMode, so that the next
        /// PresetComobBoxSelectionChanged call returns early; that handler clears it again.
        /// </summary>
        private bool _skipPresetSelectionChange;
        private ObservableCollection<ColorProfileModeViewModel> _modes = new();
        private ObservableCollection<ConnectedDisplay> _connectedDisplayNames = new();
        private bool displayColorModeDisableToolTip;
        private string toolTipContent;
        private ConnectedDisplay _selectedDisplayName;
        /// <summary>
        /// These public fields back properties; writing them directly skips SetProperty, so no
        /// change notification is raised.
        /// </summary>
        public bool _isInternalPanelSelected = true;
        public bool _isExternalPanelSelected;
        public bool isResetButtonVisible;
        /// <summary>
        /// _isModeOn is the state applied to the service, while _isToggleOn is the state persisted
        /// to configuration and pushed to the monitor repository; the constructor writes both
        /// fields directly.
        /// </summary>
        private bool _isModeOn;
        private bool _isToggleOn;
        private bool _isAdvanceMode;
        private IEnumerable<ColorProfileFeature> _features;

        #endregion private members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorProfilesViewModel"/> class.
        /// </summary>
        /// <param name="colorProfileService">The color profile service.</param>
        /// <param name="applicationColorService">The application color service.</param>
        /// <param name="configuration">The video configuration.</param>
        /// <param name="monitorRepository">Monitor repository</param>
        /// <param name="log">The logger.</param>
        /// <exception cref="ArgumentNullException">applicationColorService</exception>
        /// <exception cref="ArgumentNullException">colorProfileService</exception>
        /// <exception cref="ArgumentNullException">configuration</exception>
        public ColorProfilesViewModel(IColorProfileService colorProfileService, IApplicationColorService applicationColorService, IVideoConfiguration configuration, IMonitorRepository monitorRepository,ILog log)
        {
            // Every dependency is required; a null argument throws before any command or callback
            // is set up.
            _colorProfileService = colorProfileService ?? throw new ArgumentNullException(nameof(colorProfileService));
            _applicationColorService = applicationColorService ?? throw new ArgumentNullException(nameof(applicationColorService));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _monitorRepository = monitorRepository ?? throw new ArgumentNullException(nameof(monitorRepository));
            _log = log??throw new ArgumentNullException(nameof(log));
            // Activation runs first, so the messenger registration exists even when the platform
            // check below returns early.
            IsActive = true;
            // Copied once from the service; later code reads either this property or
            // _colorProfileService.IsAdvanceMode directly.
            IsAdvanceMode = _colorProfileService.IsAdvanceMode;
            // Commands are created before the platform check so that bindings get non-null
            // commands on unsupported platforms too.
            RestoreModeCommand = new RelayCommand(this.RestoreMode);
            SelectModeCommand = new RelayCommand<string>(this.SelectMode);
            ResetAllCommand = new RelayCommand(this.ResetAll);

            // On an unsupported platform the view model stays with empty display and mode lists,
            // and the HDR banner and reset flags are not handled.
            if (!_colorProfileService.IsPlatformSupported()) { return; };

            // Profiles must be loaded before the display list and the per-display mode lists below
            // are read.
            _colorProfileService.LoadColorAndDisplayProfile();
            // Hands the service two callbacks: brightness changes refresh the selected mode and
            // mark it as needing reset, and display changes rebuild the display list.
            _colorProfileService.WindowsBrightnessChanged = this.WindowsBrightnessChanged;
            _colorProfileService.UpdateDisplaysCallBack = this.UpdateDisplaysCallBack;

            // The chained assignment writes the backing fields rather than the IsModeOn and
            // IsToggleOn setters, so construction neither applies a mode nor pushes a setting
            // here.
            _applicationColorService.IsColorProfileEnabled = _isModeOn = _isToggleOn = configuration.ColorProfileEnabled;
            ConnectedDisplayNames = new ObservableCollection<ConnectedDisplay>(colorProfileService.GetConnectedDisplayNamesList());
            // For example, two displays give MultipleDeviceConnected true and
            // SingleDeviceConnected false, and one display gives the reverse.
            MultipleDeviceConnected = ConnectedDisplayNames.Count > 1;
            SingleDeviceConnected = !MultipleDeviceConnected;

            if (ConnectedDisplayNames.Count > 0)
            {
                // Keeps the service's current display when it is in the list and otherwise falls
                // back to the first one; the setter also calls SelectDisplay on the service.
                SelectedDisplayName = ConnectedDisplayNames.FirstOrDefault(display => display.Id == _colorProfileService.CurrentSelectedDisplay.Id) ?? ConnectedDisplayNames[0];
                if (_colorProfileService.Modes != null)
                {
                    _colorProfileService.DetectHDRDisplay();
                    // Service modes are keyed by display id, so this is the mode list of the
                    // display just selected.
                    var modes = _colorProfileService.Modes[SelectedDisplayName.Id];
                    // The current mode is the first mode flagged Selected in the service's list,
                    // or null when none is flagged.
                    _colorProfileService.CurrentMode = modes.Where(x => x.Selected).FirstOrDefault();
                    isHDROn = _colorProfileService.IsHDRON(SelectedDisplayName.Id);
                    // Setting name by display id: id 1 gives "internal.hdr" in advanced mode or
                    // "hdr" in basic mode, and id 2 gives "external2.hdr"; the category follows
                    // the same advanced or basic choice.
                    var hdr = SelectedDisplayName.Id == 1 ? IsAdvanceMode ? "internal.hdr" : "hdr" : $"external{SelectedDisplayName.Id}.hdr";
                    var hdrstatus = _monitorRepository.PushSettingData(
                    new SettingData()
                    {
                        Name = hdr,
                        Value = isHDROn,
                        Source = SettingSource.System,
                        Locked = false,
                        Visible = true,
                    }, IsAdvanceMode ? "advancedColorModes" : "basicColorModes"
                    );
                    _log.Info($"ColorProfilesViewModel [{hdr}] [{isHDROn}] [{hdrstatus}]");

                    // Records CurrentMode under the selected display id; the IsModeOn setter later
                    // reads this entry for the current display.
                    SetDisplayIndexAndCurrentMode();
                    // The panel counts as internal when the first mode's name is not a name
                    // defined in EXTERNALPANELMODE.
                    _colorProfileService.IsInternalPanel = !Enum.IsDefined(typeof(EXTERNALPANELMODE), modes?.FirstOrDefault()?.Name);
                    // Panel state is set before Modes is built because SortModes picks its
                    // ordering enum from IsInternalPanel.
                    IsInternalPanelSelected = _colorProfileService.IsInternalPanel;
                    IsExternalPanelSelected = !_colorProfileService.IsInternalPanel;
                    _applicationColorService.ColorDisplayProfile.IsInternalPanelSelected = _colorProfileService.IsInternalPanel;

                    // Passes the selected display id and name to the systray profile, if the
                    // application colour service has one.
                    UpdateConnectedDisplayforSystray();
                    _applicationColorService.ColorDisplayProfile.IsDeviceDuplicated = SelectedDisplayName.IsDeviceDuplicated;
                    _colorProfileService.GetStoredDefaultMode();
                    #region updating _features
                    // Features is only assigned when the current mode has a name; otherwise it
                    // stays null.
                    if (_colorProfileService.CurrentMode is not null && _colorProfileService.CurrentMode.Name is not null)
                    {
                        Features = _colorProfileService.CurrentMode.Features ?? new List<ColorProfileFeature>();
                    }
                    #endregion

                    // Makes the service's Selected flags agree with CurrentMode by name, so the
                    // Modes setter below picks that mode as SelectedMode.
                    foreach (ColorProfileMode mode in modes)
                    {
                        mode.Selected = (mode.Name == _colorProfileService.CurrentMode?.Name) ? true : false;
                    }

                    // Goes through the Modes setter, which sorts the wrapped modes and then sets
                    // SelectedMode from the one flagged Selected.
                    Modes = new ObservableCollection<ColorProfileModeViewModel>(modes.Select(m => new ColorProfileModeViewModel(m)));
                    // Must follow the Modes assignment because the first-launch default is looked
                    // up in Modes.
                    SetModeOnAppFirstLaunch();
                    // OS brightness is synced only when the colour profile is on.
                    if (IsModeOn)
                    {
                        _colorProfileService.SyncOSBrightnessWithApp();
                    }
                }
            }
            // Passing true makes basic mode restore IsModeOn from ColorProfileEnabled rather than
            // from the value saved for HDR.
            HandleStickyBannerForHdr(true);
            // Runs last so the stored reset ids are applied to the Modes collection built above;
            // when the early return was taken, Modes is empty and nothing is flagged.
            ExtractResetConfiguration();

        }
        #endregion

        #region Properties
        public bool DisplayColorModeDisableToolTip
        {
            get => this.displayColorModeDisableToolTip;
            set => this.SetProperty(ref this.displayColorModeDisableToolTip, value);
        }

        public string ToolTipContent
        {
            get => this.toolTipContent;
            set => SetProperty(ref this.toolTipContent, value);
        }

        /// <summary>
        /// Stored in the video configuration rather than in a field, so change notification is
        /// raised by hand after the write.
        /// </summary>
        public bool ColorProfileExpanded
        {
            get => _configuration.ColorProfileExpanded;
            set
            {
                _configuration.ColorProfileExpanded = value;
                OnPropertyChanged();
            }
        }

        public bool MultipleDeviceConnected
        {
            get => collapseDeviceSelection;
            set => SetProperty(ref collapseDeviceSelection, value);
        }

        public bool SingleDeviceConnected
        {
            get => singleDeviceConnected; set => SetProperty(ref singleDeviceConnected, value);
        }

        /// <summary>
        /// Assigning a collection replaces it with a sorted copy, which drops modes with null names
        /// or duplicate sort indexes, and then chooses SelectedMode from the sorted copy.
        /// </summary>
        public ObservableCollection<ColorProfileModeViewModel> Modes
        {
            get => _modes;
            set
            {
                SetProperty(ref _modes, SortModes(value));
                SelectedMode = Modes.FirstOrDefault(m => m.Selected);
            }
        }

        public ObservableCollection<ConnectedDisplay> ConnectedDisplayNames
        {
            get => _connectedDisplayNames;
            set => SetProperty(ref _connectedDisplayNames, value);
        }

        /// <summary>
        /// The service is told about the display on every non-null assignment, because the
        /// SetProperty result is not checked; null is stored but not passed on.
        /// </summary>
        public ConnectedDisplay SelectedDisplayName
        {
            get => _selectedDisplayName;
            set
            {
                SetProperty(ref _selectedDisplayName, value);
                if (value is not null)
                {
                    _colorProfileService.CurrentSelectedDisplay = value;
                    _colorProfileService.SelectDisplay(value.Id);
                }
            }
        }

        public bool IsInternalPanelSelected
        {
            get => _isInternalPanelSelected;
            set => SetProperty(ref _isInternalPanelSelected, value);
        }

        /// <summary>
        /// The reset button is shown only for internal panels, so it is hidden whenever an external
        /// panel is selected.
        /// </summary>
        public bool IsExternalPanelSelected
        {
            get => _isExternalPanelSelected;
            set
            {
                IsResetButtonVisible = !value;
                SetProperty(ref _isExternalPanelSelected, value);
            }
        }

        public bool IsResetButtonVisible
        {
            get => isResetButtonVisible;
            set => SetProperty(ref isResetButtonVisible, value);
        }

        /// <summary>
        /// Order matters: the value is stored first, so SelectMode takes its apply path, and
        /// IsToggleOn is read before it is updated, so SetModeOFF runs only when a mode was on and
        /// is being turned off.
        /// </summary>
        public bool IsModeOn
        {
            get => _isModeOn;
            set
            {
                SetProperty(ref _isModeOn, value);
                _applicationColorService.IsColorProfileEnabled = value;
                // The mode is reapplied only when it is the one recorded for the current display
                // in DisplayIndex_CurrentMode.
                if (value && _colorProfileService.CurrentMode is not null &&
                    _colorProfileService.CurrentMode.Name is not null &&
                    _colorProfileService.DisplayIndex_CurrentMode[_colorProfileService.CurrentSelectedDisplay.Id].Name == _colorProfileService.CurrentMode.Name)
                {
                    SelectMode(_colorProfileService.CurrentMode.Name);
                }

                if (!value && IsToggleOn)
                {
                    _colorProfileService.SetModeOFF();
                }
                // Goes through the IsToggleOn setter, so every IsModeOn change is also persisted
                // and pushed.
                IsToggleOn = value;
            }
        }

        /// <summary>
        /// Each assignment, even with an unchanged value, writes ColorProfileEnabled to the
        /// configuration and pushes it under the "display" category. The setting name is
        /// "advancedColorModes" or "basicColorModes".
        /// </summary>
        public bool IsToggleOn
        {
            get => _isToggleOn;
            set
            {
                SetProperty(ref _isToggleOn, value);
                _configuration.ColorProfileEnabled = value;
                _monitorRepository.PushSettingData(
                  new SettingData()
                  {
                      Name = IsAdvanceMode ? "advancedColorModes" : "basicColorModes",
                      Value = value,
                      Source = SettingSource.System,
                      Locked = false,
                      Visible = true,
                  }, "display"
                  );
            }
        }

        public bool IsAdvanceMode
        {
            get => _isAdvanceMode;
            set => SetProperty(ref _isAdvanceMode, value);
        }

        public ColorProfileModeViewModel SelectedMode
        {
            get => _selectedMode;
            set
            {
                if (_selectedMode != value)
                {
                    SetProperty(ref _selectedMode, value);
                }
            }
        }

        /// <summary>
        /// The assigned features are sorted and duplicates removed before storing; null passes
        /// through as null.
        /// </summary>
        public IEnumerable<ColorProfileFeature> Features
        {
            get => _features;
            set { SetProperty(ref _features, SortFeatures(value)); }
        }

        #endregion
        #region Commands

        public ICommand RestoreModeCommand { get; }

        public ICommand ResetAllCommand { get; }

        public ICommand SelectModeCommand { get; }
        #endregion
        protected override void OnActivated()
        {
            // The static lambda receives this recipient as r, so the registration captures no
            // instance state; the payload is handed to the private Receive method.
            this.Messenger.Register<ColorProfilesViewModel, VideoPayload>(this, static (r, m) =>
            {
                r.Receive(m);
            });
        }


        /// <summary>
        /// This method sorts the features
        /// </summary>
        /// <param name="features"></param>
        /// <returns></returns>
        public IEnumerable<ColorProfileFeature> SortFeatures(IEnumerable<ColorProfileFeature> features)
        {
            // Orders features by the integer value of the enum member named by each VCPName, using
            // AdvanceModeFeaturesIndex or BasicModeFeaturesIndex. The VCPName strings of the given
            // objects are changed in place.
            if (features is null)
            {
                return null;
            }

            var tempFeatures = features.Where(m => m.VCPName is not null).ToArray();
            var dictionary = new SortedDictionary<int, ColorProfileFeature>();
            foreach (var feature in tempFeatures.Where(feature => feature.VCPName.Contains(" ")))
            {
                // Spaces become underscores so multi-word names can match enum member names in
                // Enum.TryParse.
                feature.VCPName = feature.VCPName.Replace(" ", "_");
            }
            for (int i = 0; i < tempFeatures.Length; i++)
            {
                var currentMode = tempFeatures[i].VCPName;
                int sortIndex = 0;
                if (_colorProfileService.IsAdvanceMode)
                {
                    // A name that does not parse yields the enum's zero value, so all unknown
                    // names share one key and only the first of them is kept.
                    Enum.TryParse(currentMode, out AdvanceModeFeaturesIndex panelFeaturesIndex);
                    sortIndex = (int)panelFeaturesIndex;
                }
                else
                {
                    Enum.TryParse(currentMode, out BasicModeFeaturesIndex panelFeaturesIndex);
                    sortIndex = (int)panelFeaturesIndex;
                }
                // When two features map to the same index, the first one wins and later ones are
                // dropped, so the result can be shorter than the input.
                if (!dictionary.ContainsKey(sortIndex))
                {
                    dictionary.Add(sortIndex, tempFeatures[i]);
                }
            }
            // SortedDictionary yields values in ascending key order; for example, features whose
            // enum values are 4, 1 and 2 come out as 1, 2, 4.
            tempFeatures = dictionary.Values.ToArray();
            foreach (var feature in tempFeatures.Where(feature => feature.VCPName.Contains("_")))
            {
                // Every underscore is turned back into a space, including any that were in the
                // name before the first replacement.
                feature.VCPName = feature.VCPName.Replace("_", " ");
            }
            return tempFeatures.ToList();
        }

        /// <summary>
        /// This method sorts the modes
        /// </summary>
        /// <param name="modes"></param>
        /// <returns></returns>
        public ObservableCollection<ColorProfileModeViewModel> SortModes(ObservableCollection<ColorProfileModeViewModel> modes)
        {
            // Mode names are changed in place from spaces to underscores and stay that way, which
            // is the form SelectMode later hands to Enum.Parse for MODE.
            if (modes == null) return null;

            ObservableCollection<ColorProfileModeViewModel> sortedCollection = new ObservableCollection<ColorProfileModeViewModel>();
            SortedDictionary<int, ColorProfileModeViewModel> sortedDictionary = new SortedDictionary<int, ColorProfileModeViewModel>();

            var modeArray = modes.Where(m => m.Name is not null).ToArray();
            foreach (var mode in modeArray.Where(mode => mode.Name.Contains(" ")))
            {
                mode.Name = mode.Name.Replace(" ", "_");
            }
            for (int i = 0; i < modeArray.Length; i++)
            {
                var currentMode = modeArray[i].Name;
                int sortIndex = 0;
                // Advanced mode uses separate index enums for internal and external panels, so the
                // same mode name can sort differently on each panel type.
                if (_colorProfileService.IsAdvanceMode)
                {
                    if (_colorProfileService.IsInternalPanel)
                    {
                        Enum.TryParse(currentMode, out AdvanceModes_Internalpanel_Index panelFeaturesIndex);
                        sortIndex = (int)panelFeaturesIndex;
                    }
                    else
                    {
                        Enum.TryParse(currentMode, out AdvanceModes_Externalpanel_Index panelFeaturesIndex);
                        sortIndex = (int)panelFeaturesIndex;
                    }
                }
                else
                {
                    Enum.TryParse(currentMode, out BasicModesIndex basicModesIndex);
                    sortIndex = (int)basicModesIndex;
                }
                // As with features, unknown names all fall on the zero key and duplicate indexes
                // keep only the first mode seen.
                if (!sortedDictionary.ContainsKey(sortIndex))
                {
                    sortedDictionary.Add(sortIndex, modeArray[i]);
                }

            }
            modeArray = sortedDictionary.Values.ToArray();
            foreach (var mode in modeArray)
            {
                sortedCollection.Add(mode);
            }
            return sortedCollection;
        }

        /// <summary>
        /// Select the specified color mode
        /// </summary>
        /// <param name="modeName">The name of the mode to select</param>
        public void SelectMode(string modeName)
        {
            // Applies a mode by name when the profile is on, or turns the profile off; it then
            // refreshes the view models and pushes the chosen mode to the monitor repository.
            _log.Info("ColorProfileViewModel SelectMode");
            if (modeName is null) { return; }
            // Enum.Parse throws for a name that is not a MODE member; the int value is what the
            // service's SetColorMode takes.
            var mode = (int)Enum.Parse<MODE>(modeName);
            // The service's return value becomes CurrentMode in both branches, including the
            // result of SetModeOFF.
            _colorProfileService.CurrentMode = IsModeOn is true ? _colorProfileService.SetColorMode(mode, true) : _colorProfileService.SetModeOFF();
            UpdateModesFeaturesAndDisplayIndex();
            // SelectedMode follows the Selected flags that UpdateModesFeaturesAndDisplayIndex has
            // just set.
            SelectedMode = Modes.FirstOrDefault(m => m.Selected);
            _applicationColorService?.UpdateCurrentModeInColorProfile();

            if (SelectedMode is not null && !string.IsNullOrEmpty(SelectedMode.Name))
            {
                // Uses the selected display id, for example display 1 gives "internal.mode" or
                // "mode", and display 3 gives "external3.mode". The value is the lowercase MODE name.
                var name = SelectedDisplayName.Id == 1 ? IsAdvanceMode ? "internal.mode" : "mode" : $"external{SelectedDisplayName.Id}.mode";
                var modestatus = _monitorRepository.PushSettingData(
                new SettingData()
                {
                    Name = name,
                    Value = ((MODE)mode).ToString().ToLowerInvariant(),
                    Source = SettingSource.System,
                    Locked = false,
                    Visible = true,
                }, IsAdvanceMode ? "advancedColorModes" : "basicColorModes"
                );
                _log.Info($"ColorProfilesViewModel [{name}] [{((MODE)mode).ToString().ToLowerInvariant()}] [{modestatus}]");
            }
        }
        /// <summary>
        /// This method is used to reset the selected mode
        /// </summary>
        public void RestoreMode()
        {
            // The service resets the selected mode and returns its features, which replace
            // Features after sorting.
            var features = _colorProfileService.ResetMode();
            Features = new ObservableCollection<ColorProfileFeature>(features);
            _colorProfileService.SyncOSBrightnessWithApp();
            _applicationColorService?.UpdateCurrentModeInColorProfile();

            // Reset flags are only kept for the selected mode; clearing it and rewriting the
            // configuration removes its id from ResetText.
            if (SelectedMode != null)
            {
                SelectedMode.ResetRequired = false;
                UpdateResetConfiguration();
            }
        }
        /// <summary>
        /// This method is used to reset all the modes including internal and external panels
        /// </summary>
        public void ResetAll()
        {

            // The mode that the service reports after resetting every mode becomes the current
            // mode.
            var currentMode = _colorProfileService.ResetAllModes();
            _colorProfileService.CurrentMode = currentMode;
            UpdateModesFeaturesAndDisplayIndex();
            _applicationColorService?.UpdateCurrentModeInColorProfile();

            var selectedMode = Modes.FirstOrDefault(m => m.Selected);
            // The skip flag is set only when SelectedMode will change, so the combo box event
            // raised by that change does not apply the mode a second time.
            _skipPresetSelectionChange = selectedMode != SelectedMode;
            SelectedMode = selectedMode;
            // Reset flags are tracked for internal panels only, so they are all cleared and
            // ResetText is emptied only in that case.
            if (IsInternalPanelSelected)
            {
                foreach (var item in Modes)
                {
                    item.ResetRequired = false;
                }
                UpdateResetConfiguration();
            }
        }
        /// <summary>
        /// Handle the selection changed event in the preset ComboBox
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        [ExcludeFromCodeCoverage]
        public void PresetComobBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            // A programmatic selection is swallowed once and the flag is cleared, so the next user
            // selection is handled.
            if (_skipPresetSelectionChange)
            {
                _log.Info($"ColorProfileViewModel PresetComboBoxSelectionChanged - Skipped because the current mode already updated.");
                _skipPresetSelectionChange = false;
                return;
            }

            _log.Info("ColorProfileViewModel PresetComobBoxSelectionChanged");
            // Only external panels apply a preset from this event; for an internal panel nothing
            // is applied here.
            if (IsExternalPanelSelected)
            {
                ComboBox presetComboBox = (ComboBox)e.OriginalSource;
                if (presetComboBox.Items.Count == 0)
                {
                    return;
                }
                if (presetComboBox.SelectedItem is not ColorProfileModeViewModel selectedPreset)
                {
                    return;
                }
                // The mode is applied on a thread-pool thread, and the selected item's Name is
                // passed in its underscore form.
                Task.Run(() => SelectMode(selectedPreset.Name));
            }
        }

        /// <summary>
        /// Handle the selection changed event in the display name ComboBox
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        [ExcludeFromCodeCoverage]
        public void DisplayNameComboBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            _log.Info("ColorProfileViewModel DisplayNameComboBoxSelectionChanged");
            var comboBox = (ComboBox)e.OriginalSource;
            // An empty display list means there is nothing to switch to, so the service is not
            // touched.
            if (comboBox.Items.Count == 0)
            {
                return;
            }
            UpdateDisplayNameSelectedChanged();
        }

        /// <summary>
        /// Update to the connected display
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void UpdateDisplaysCallBack()
        {
            // Display changes are only handled in advanced mode; in basic mode the call is just
            // logged.
            if (_colorProfileService.IsAdvanceMode)
            {
                _colorProfileService.ProgressBarCallBack?.Invoke(true);
                // The display list is read on the calling thread, and only the collection updates
                // are marshalled to the UI thread.
                var displayNames = _colorProfileService.GetConnectedDisplayNamesList();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ConnectedDisplayNames.Clear();
                    ConnectedDisplayNames = new ObservableCollection<ConnectedDisplay>(displayNames);
                    _log.Info(@"ColorProfileViewModel UpdateDisplay ConnectedDisplay Count " + ConnectedDisplayNames.Count);
                    // An existing selection is kept; the first display is selected, and the single
                    // or multiple flags are recomputed, only when nothing was selected.
                    if (SelectedDisplayName is null && ConnectedDisplayNames.Count > 0)
                    {
                        SelectedDisplayName = ConnectedDisplayNames[0];
                        MultipleDeviceConnected = ConnectedDisplayNames.Count > 1;
                        SingleDeviceConnected = !MultipleDeviceConnected;
                        _log.Info(@"ColorProfileViewModel UpdateDisplay SelectedDisplay Name " + SelectedDisplayName.Name);
                    }

                    #region notifying configuration changed
                    // An empty or null display list makes the service enumerate displays again.
                    if (displayNames is null || !displayNames.Any())
                    {
                        _colorProfileService.ReEnumerate();
                    }
                    #endregion
                });
            }
            else
            {
                _log.Info(@"UpdateDisplaysCallBack IsAdvanceMode is false");
            }
        }

        /// <summary>
        /// This method updates the changes being made to the sliders
        /// </summary>
        /// <param name="vcp"></param>
        /// <param name="value"></param>
        /// <param name="updateCurrentMode"></param>
        public void UpdateSliderChanges(VCP vcp, int value, bool updateCurrentMode = true)
        {
            // The VCP value is saved first; updateCurrentMode false skips refreshing the colour
            // profile copy of the current mode.
            _colorProfileService.SaveVCPValue(vcp, value);
            if (updateCurrentMode)
            {
                _applicationColorService.UpdateCurrentModeInColorProfile();
            }

            // A slider change on an internal panel marks the selected mode as needing reset and
            // persists that flag.
            if (SelectedMode is not null && IsInternalPanelSelected)
            {
                SelectedMode.ResetRequired = true;
                UpdateResetConfiguration();
            }
        }


        private void UpdateResetConfiguration()
        {
            // For example, modes with ids 2 and 5 flagged give ResetText "2;5", and no flagged
            // modes give an empty string.
            var array = Modes
                .Where(m => m.ResetRequired).Select(m => m.Id)
                .ToArray();
            _configuration.ResetText = array.Length == 0 ? string.Empty : string.Join(";", array);
        }

        /// <summary>
        /// Inverse of UpdateResetConfiguration: "2;5" flags the modes with ids 2 and 5 and clears
        /// every other mode's flag; an empty ResetText leaves all flags as they are.
        /// </summary>
        private void ExtractResetConfiguration()
        {
            string resetText = _configuration.ResetText;
            if (string.IsNullOrEmpty(resetText))
            {
                return;
            }

            var idsText = resetText.Split(';', StringSplitOptions.RemoveEmptyEntries);
            foreach (var mode in Modes)
            {
                // Ids are compared as text, so each mode id is converted with ToString before the
                // lookup.
                mode.ResetRequired = idsText.Contains(mode.Id.ToString());
            }
        }

        /// <summary>
        /// Handles a VideoPayload message by re-reading the current mode from the service and
        /// moving the selection to it; the payload's content is not read.
        /// </summary>
        private void Receive(VideoPayload payload)
        {
            // The flag stays true while the mode view models are updated, and is then reset to
            // true only if SelectedMode is about to change.
            _skipPresetSelectionChange = true;
            _colorProfileService.CurrentMode = _colorProfileService.GetCurrentMode(true);
            _log.Info(@"ColorProfileViewModel Receive: current ColorMode is  " + _colorProfileService.CurrentMode.Name);
            UpdateModesAndFeatures(_colorProfileService.CurrentMode);
            var selectedMode = Modes.FirstOrDefault(m => m.Selected);
            _skipPresetSelectionChange = selectedMode != SelectedMode;
            SelectedMode = selectedMode;
            _log.Info(@"ColorProfileViewModel Receive: selected Color Mode is " + SelectedMode?.Name);
            //Update Colorprofile payload for Systray
            UpdateConnectedDisplayforSystray();
            // The systray profile's default mode is set to the mode just read from the service.
            _applicationColorService.ColorDisplayProfile.DefaultMode = _colorProfileService.CurrentMode;
        }

        /// <summary>
        /// Keeps one entry per display id in the service's map, adding it or overwriting it with
        /// CurrentMode, which may be null.
        /// </summary>
        private void SetDisplayIndexAndCurrentMode()
        {
            if (!_colorProfileService.DisplayIndex_CurrentMode.ContainsKey(_colorProfileService.CurrentSelectedDisplay.Id))
            {
                _colorProfileService.DisplayIndex_CurrentMode.Add(_colorProfileService.CurrentSelectedDisplay.Id, _colorProfileService.CurrentMode);
            }
            else
            {
                _colorProfileService.DisplayIndex_CurrentMode[_colorProfileService.CurrentSelectedDisplay.Id] = _colorProfileService.CurrentMode;
            }
        }

        /// <summary>
        /// The preset whose Id matches the new mode is selected and gets its features; all others
        /// are deselected, and a null mode deselects every preset and leaves Features empty.
        /// </summary>
        private void UpdateModesAndFeatures(ColorProfileMode newMode)
        {
            _log.Info(@"ColorProfileViewModel UpdateModesAndFeatures: Color Mode is " + newMode?.Name);
            foreach (ColorProfileModeViewModel preset in _modes)
            {
                if (preset.Id == newMode?.Id)
                {
                    preset.Selected = true;
                    preset.Features = newMode?.Features;
                }
                else
                {
                    preset.Selected = false;
                }
            }
            Features = new ObservableCollection<ColorProfileFeature>(newMode?.Features ?? new List<ColorProfileFeature>());
        }

        /// <summary>
        /// Called by the service after a Windows brightness change; the service's current mode is
        /// shown again, and on an internal panel the selected mode is flagged for reset.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void WindowsBrightnessChanged()
        {
            var newMode = _colorProfileService.CurrentMode;
            UpdateModesAndFeatures(newMode);
            if (SelectedMode is not null && IsInternalPanelSelected)
            {
                SelectedMode.ResetRequired = true;
                UpdateResetConfiguration();
            }
        }

        /// <summary>
        /// The map entry is written even when CurrentMode is null, while brightness sync and the
        /// view model refresh need a current mode.
        /// </summary>
        private void UpdateModesFeaturesAndDisplayIndex()
        {
            SetDisplayIndexAndCurrentMode();
            if (_colorProfileService?.CurrentMode != null)
            {
                _colorProfileService.SyncOSBrightnessWithApp();
                _log.Info("UpdateModesFeaturesAndDisplayIndex    " + _colorProfileService.CurrentMode?.ToString());
                UpdateModesAndFeatures(_colorProfileService.CurrentMode);
            }
        }

        /// <summary>
        /// In basic mode, HDR forces the profile off and remembers its previous state; in both
        /// modes it builds the HDR banner and hands it to the service's callback.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void HandleStickyBannerForHdr(bool initialization = false)
        {
            #region HDR Sticky banner handling
            if (!IsAdvanceMode)
            {
                if (_colorProfileService.CurrentMode == null)
                {
                    _colorProfileService.GetStoredDefaultMode();
                }
                // With HDR on, the current on state is saved in ColorProfileEnabledForHdr before
                // IsModeOn is cleared; clearing it calls SetModeOFF if the toggle was on.
                if (isHDROn)
                {
                    _configuration.ColorProfileEnabledForHdr = IsModeOn;
                    IsModeOn = false;
                }
                else
                {
                    // IsToggleOn is assigned first, so when the restored value is false the
                    // IsModeOn setter sees the toggle already off and does not call SetModeOFF.
                    IsModeOn = IsToggleOn = initialization ? _configuration.ColorProfileEnabled : _configuration.ColorProfileEnabledForHdr;
                }

                DisplayColorModeDisableToolTip = isHDROn;
                ToolTipContent = ColorProfiles.Languages.Resources.Alert_HDR_On_Basic_Mode;
            }

            // A new banner is built on every call and always passed on, so a display without HDR
            // hides any banner shown before.
            ColorPluginHDRStickyBanner hdrAlertStickyBanner = new();
            if (isHDROn)
            {
                hdrAlertStickyBanner.ShowHDRAlert = true;
                hdrAlertStickyBanner.HDRAlertMessage = IsAdvanceMode ? ColorProfiles.Languages.Resources.Alert_HDR_On_Advance_Mode : ColorProfiles.Languages.Resources.Alert_HDR_On_Basic_Mode;
                hdrAlertStickyBanner.HDRAlertHyperlinkText = ColorProfiles.Languages.Resources.Navigate_Windows_Settings;
            }
            else
            {
                hdrAlertStickyBanner.ShowHDRAlert = false;
            }
            _colorProfileService.UpdateHdrAlertCallBack?.Invoke(hdrAlertStickyBanner);

            #endregion
        }

        [ExcludeFromCodeCoverage]
        private void UpdateDisplayNameSelectedChanged()
        {
            // The progress bar is shown for the whole switch and hidden at the end of this method.
            _colorProfileService.ProgressBarCallBack?.Invoke(true);

            if (SelectedDisplayName == null && ConnectedDisplayNames.Count > 0)
            {
                SelectedDisplayName = ConnectedDisplayNames[0];
            }
            _colorProfileService.CurrentSelectedDisplay = SelectedDisplayName;
            _colorProfileService.SelectDisplay(_colorProfileService.CurrentSelectedDisplay.Id);
            // Here the panel type comes from the service's display check, whereas the constructor
            // derives it from the first mode's name.
            _colorProfileService.IsInternalPanel = _colorProfileService.CheckIfInternalPanel(SelectedDisplayName.Id);
            isHDROn = _colorProfileService.IsHDRON(SelectedDisplayName.Id);
            // Uses the same HDR setting names as the constructor: display 1 gives "internal.hdr"
            // or "hdr", and display 3 gives "external3.hdr".
            var hdr = SelectedDisplayName.Id == 1 ? IsAdvanceMode ? "internal.hdr" : "hdr" : $"external{SelectedDisplayName.Id}.hdr";
            var status = _monitorRepository.PushSettingData(
                    new SettingData()
                    {
                        Name = hdr,
                        Value = isHDROn,
                        Source = SettingSource.System,
                        Locked = false,
                        Visible = true,
                    }, IsAdvanceMode ? "advancedColorModes" : "basicColorModes"
                    );
            _log.Info($"ColorProfilesViewModel [{hdr}] [{isHDROn}] [{status}]");

            IsInternalPanelSelected = _colorProfileService.IsInternalPanel;
            IsExternalPanelSelected = !_colorProfileService.IsInternalPanel;
            _applicationColorService.ColorDisplayProfile.IsInternalPanelSelected = _colorProfileService.IsInternalPanel;
            UpdateConnectedDisplayforSystray();
            _applicationColorService.ColorDisplayProfile.IsDeviceDuplicated = SelectedDisplayName.IsDeviceDuplicated;
            _log.Info($"DisplayNameComboBoxSelectionChanged SelectedDisplayName => '{SelectedDisplayName.Id} : {SelectedDisplayName.Name}', IsExternalPanelSelected  " + IsExternalPanelSelected);
            if (_colorProfileService.Modes is not null && _colorProfileService.Modes.Count > 0)
            {
                _colorProfileService.DetectHDRDisplay();
                var modes = _colorProfileService.Modes[SelectedDisplayName.Id];
                // Logs the count of the Modes collection still bound, before it is replaced below.
                _log.Info("ColorProfileViewModel DisplayNameComboBoxSelectionChanged Modes  " + Modes.Count());
                _colorProfileService.CurrentMode = modes.Where(x => x.Selected).FirstOrDefault();

                SetDisplayIndexAndCurrentMode();
                // Modes and Features are bound properties, so they are replaced on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Modes = new ObservableCollection<ColorProfileModeViewModel>(modes.Select(m => new ColorProfileModeViewModel(m)));
                    Features = _colorProfileService.CurrentMode?.Features ?? new List<ColorProfileFeature>();
                });

                _log.Info("ColorProfileViewModel DisplayNameComboBoxSelectionChanged Features  " + Features.Count());

                // Stored reset flags are restored onto the new mode view models for internal
                // panels only.
                if (IsInternalPanelSelected)
                {
                    ExtractResetConfiguration();
                }
            }

            // Runs after the panel and HDR state of the new display are known; in basic mode the
            // saved ColorProfileEnabledForHdr value is restored.
            HandleStickyBannerForHdr();
            _applicationColorService?.Refresh();
            _log.Info("DisplayNameComboBoxSelectionChanged ProgressBarCallBack  " + false);
            _colorProfileService.ProgressBarCallBack?.Invoke(false);
        }
        [ExcludeFromCodeCoverage]
        void SetModeOnAppFirstLaunch()
        {
            // The flag is cleared before the default is applied, so the default is attempted at
            // most once, even if applying it fails.
            if (_configuration.FreshInstallation)
            {
                _configuration.FreshInstallation = false;
                string modeName;
                // Basic mode defaults to "Color", an advanced internal panel to "OEM1", and an
                // advanced external panel to the service's default mode for that display.
                if (!_colorProfileService.IsAdvanceMode)
                {
                    modeName = "Color";
                }
                else if (IsInternalPanelSelected)
                {
                    modeName = "OEM1";
                }
                else if (IsExternalPanelSelected)
                {
                    modeName = _colorProfileService.GetDefaultModeForExternalDisplay().ToString();
                }
                else
                {
                    throw new InvalidOperationException("Invalid color profile mode.");
                }
                SetDefaultModeOnFreshInstallation(modeName);
                var selectedMode = Modes.FirstOrDefault(m => m.Selected);
                // As in ResetAll, the skip flag stops the combo box from applying the default mode
                // a second time.
                _skipPresetSelectionChange = selectedMode != SelectedMode;
                SelectedMode = selectedMode;
                _log.Info(@"****** ColorProfileViewModel selected mode for first launch  " + SelectedMode?.Name);
            }
        }
        [ExcludeFromCodeCoverage]
        private void SetDefaultModeOnFreshInstallation(string modeName)
        {
            // Failures, including a name that is not a MODE member, are logged and swallowed, so a
            // bad default never stops construction.
            try
            {
                _log.Debug("ColorProfileViewModel SetDefaultModeOnFreshInstallation");
                if (modeName is null) { return; }
                var mode = (int)Enum.Parse<MODE>(modeName);
                if (IsModeOn is true)
                {
                    _colorProfileService.CurrentMode = _colorProfileService.SetColorMode(mode, true);
                    _log.Info(@"ColorProfileViewModel SetDefaultModeOnFreshInstallation current mode " + _colorProfileService.CurrentMode.Name);
                    UpdateModesFeaturesAndDisplayIndex();
                    _applicationColorService?.UpdateCurrentModeInColorProfile();
                }
                else
                {
                    // With the profile off nothing is applied; the preset whose Id equals the MODE
                    // value is only marked as selected.
                    foreach (ColorProfileModeViewModel preset in _modes)
                    {
                        preset.Selected = preset.Id == mode;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex, "ColorProfileViewModel SetDefaultModeOnFreshInstallation Exception.");
            }
        }

        /// <summary>
        /// Both the application colour service's current display and its display profile must
        /// exist; the selected display's id and name are then copied into that profile.
        /// </summary>
        private void UpdateConnectedDisplayforSystray()
        {
            if (_applicationColorService?.CurrentDisplay != null && _applicationColorService?.ColorDisplayProfile != null)
            {
                _log.Info($"ColorProfileViewModel UpdateConnectedDisplayforSystray {SelectedDisplayName.Id},{SelectedDisplayName.Name}");
                _applicationColorService.ColorDisplayProfile.CurrentDisplay = SelectedDisplayName.Id;
                _applicationColorService.ColorDisplayProfile.CurrentDisplayDeviceName = SelectedDisplayName.Name;
            }
        }
    }
}

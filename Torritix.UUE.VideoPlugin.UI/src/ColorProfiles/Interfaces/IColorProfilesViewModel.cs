/*
 * Contract for the color profile view: its mode list, the features shown, an on/off flag, and
 * methods that restore a mode or select one by name.
 */
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.ColorProfiles.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.UUE.VideoPlugin.UI.ColorProfiles.Interfaces
{
	public interface IColorProfilesViewModel
	{
		ObservableCollection<ColorProfileModeViewModel> Modes { get; set; }
		IEnumerable<ColorProfileFeature> Features { get; set; }
		bool IsModeOn { get; set; }
		void RestoreMode();
		void SelectMode(string modeName);
	}
}

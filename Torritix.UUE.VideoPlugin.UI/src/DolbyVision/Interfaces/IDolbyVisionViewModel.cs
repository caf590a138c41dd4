/*
 * Contract for the Dolby Vision view: a read-only mode list, a flag that shows the list, and mode
 * selection by key.
 */
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Model;
using System.Collections.ObjectModel;

namespace Torritix.UUE.VideoPlugin.UI.DolbyVision.Interfaces
{
	public interface IDolbyVisionViewModel
	{
		ObservableCollection<DolbyModeViewModel> Modes { get; }

		bool ShowList { get; set; }

		void SetDolbyMode(string key);
	}
}

/*
 * Contract for the main video view: the plugin title and whether the Dolby and advanced modes are
 * shown.
 */
namespace Torritix.UUE.VideoPlugin.UI.Interfaces
{
	public interface IVideoMainViewModel
	{
		public string VideoPluginTitle { get; set; }
		public bool ShowDolbyMode { get; set; }
		public bool ShowAdvanceMode { get; set; }
	}
}

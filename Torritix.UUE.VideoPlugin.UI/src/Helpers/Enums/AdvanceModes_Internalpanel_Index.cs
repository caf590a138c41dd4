/*
 * Fixed positions of the five internal-panel advanced modes, from INTERNET at 0 to VIBRANT at 4.
 */
namespace Torritix.UUE.VideoPlugin.UI.Helpers.Enums
{
	public enum AdvanceModes_Internalpanel_Index
	{
		INTERNET = 0,
		CINEMA = 1,
		HDVIDEO = 2,
		PHOTO = 3,
		VIBRANT = 4
	}
}

/*
 * Fixed positions of the four basic modes, from MOVIE at 0 to ANIMATION at 3.
 */
namespace Torritix.UUE.VideoPlugin.UI.Helpers.Enums
{
	public enum BasicModesIndex
	{
		MOVIE = 0,
		COMFORTVIEW = 1,
		SPORTS = 2,
		ANIMATION = 3
	}
}

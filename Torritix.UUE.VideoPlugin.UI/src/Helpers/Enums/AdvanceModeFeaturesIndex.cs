/*
 * Fixed positions of the ten advanced-mode features, from Brightness at 0 to Blue_Gain at 9.
 */
namespace Torritix.UUE.VideoPlugin.UI.Helpers.Enums
{
	public enum AdvanceModeFeaturesIndex
	{
		Brightness = 0,
		Contrast = 1,
		Black_Level = 2,
		Temperature = 3,
		Gamma = 4,
		Saturation = 5,
		White_Point = 6,
		Red_Gain = 7,
		Green_Gain = 8,
		Blue_Gain = 9
	}
}

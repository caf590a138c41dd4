/*
 * Fixed positions of the three basic-mode features: saturation, temperature and contrast.
 */
namespace Torritix.UUE.VideoPlugin.UI.Helpers.Enums
{
	public enum BasicModeFeaturesIndex
	{
		Saturation = 0,
		Temperature = 1,
		Contrast = 2
	}
}

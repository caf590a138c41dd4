/*
 * Contract that exposes whether per-application color is turned on or off.
 */
namespace Torritix.UUE.VideoPlugin.UI.ApplicationColor.Interfaces
{
	public interface IApplicationColorViewModel
	{
		bool IsApplicationColorEnabled { get; set; }
	}
}

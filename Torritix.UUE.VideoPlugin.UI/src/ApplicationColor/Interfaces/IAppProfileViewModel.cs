/*
 * Contract for one application's color profile entry, holding its name and chosen mode.
 */
using Torritix.UUE.VideoPlugin.Core.Models;

namespace Torritix.UUE.VideoPlugin.UI.ApplicationColor.Interfaces
{
	public interface IAppProfileViewModel
	{
		string Name { get; set; }
		ColorProfileMode Mode { get; set; }
	}
}

/*
 * Video plugin configuration values: which sections are expanded, sticky banner and reset text,
 * enable flags for color features, fresh-installation state, and the date monthly settings were
 * last sent.
 */
using System;

namespace Torritix.UUE.VideoPlugin.UI.Configurations
{
	public interface IVideoConfiguration
	{
		public DateTime VideoMothlySettingsLastSentDate { get; set; }
		public bool ColorProfileExpanded { get; set; }
		public bool ApplicationColorExpanded { get; set; }
		public bool DisplayStickyBanner { get; set; }
		public bool DolbyVisionExpanded { get; set; }
		public string ResetText { get; set; }

		public bool ColorProfileEnabled { get; set; }
		public bool ColorProfileEnabledForHdr { get; set; }
		public bool ApplicationColorEnabled { get; set; }
		public bool FreshInstallation { get; set; }
	}
}

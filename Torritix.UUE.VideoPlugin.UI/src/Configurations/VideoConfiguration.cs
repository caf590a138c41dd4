/*
 * Exposes the video plugin's settings as properties, and each one reads and writes the same-named
 * member reached through VideoPersistConfiguration, with no conversion or validation.
 * GetInternalConfigurationType tells ConfigurationBase which type holds the persisted values, so
 * anything added to that type can be surfaced here as another pass-through property.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.VideoPlugin.Core;

namespace Torritix.UUE.VideoPlugin.UI.Configurations
{
    public class VideoConfiguration : ConfigurationBase, IVideoConfiguration
    {
        public const string FileName = "Video.cfg";

        /// <summary>
        /// Hands ConfigurationBase the persisted type. Changing it must keep every member used by
        /// the properties below available.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override Type GetInternalConfigurationType()
        {
            return typeof(VideoPersistConfiguration);
        }

        /// <summary>
        /// The public name differs from the backing member VideoMonthySettingsLastTimeStamp, so
        /// search for the backing value under that spelling.
        /// </summary>
        public DateTime VideoMothlySettingsLastSentDate
        {
            get => VideoPersistConfiguration.VideoMonthySettingsLastTimeStamp;
            set => VideoPersistConfiguration.VideoMonthySettingsLastTimeStamp = value;
        }

        /// <summary>
        /// The three Expanded flags record whether a section is open. They are stored independently
        /// of the Enabled flags.
        /// </summary>
        public bool ColorProfileExpanded
        {
            get => VideoPersistConfiguration.ColorProfileExpanded;
            set => VideoPersistConfiguration.ColorProfileExpanded = value;
        }

        public bool ApplicationColorExpanded
        {
            get => VideoPersistConfiguration.ApplicationColorExpanded;
            set => VideoPersistConfiguration.ApplicationColorExpanded = value;
        }

        public bool DisplayStickyBanner
        {
            get => VideoPersistConfiguration.DisplayStickyBanner;
            set => VideoPersistConfiguration.DisplayStickyBanner = value;
        }

        public bool DolbyVisionExpanded
        {
            get => VideoPersistConfiguration.DolbyVisionExpanded;
            set => VideoPersistConfiguration.DolbyVisionExpanded = value;
        }

        public string ResetText
        {
            get => VideoPersistConfiguration.ResetText;
            set => VideoPersistConfiguration.ResetText = value;
        }

        public bool ColorProfileEnabled
        {
            get => VideoPersistConfiguration.ColorProfileEnabled;
            set => VideoPersistConfiguration.ColorProfileEnabled = value;
        }

        /// <summary>
        /// Stored apart from ColorProfileEnabled, so turning one on or off leaves the other
        /// unchanged.
        /// </summary>
        public bool ColorProfileEnabledForHdr
        {
            get => VideoPersistConfiguration.ColorProfileEnabledForHdr;
            set => VideoPersistConfiguration.ColorProfileEnabledForHdr = value;
        }

        public bool ApplicationColorEnabled
        {
            get => VideoPersistConfiguration.ApplicationColorEnabled;
            set => VideoPersistConfiguration.ApplicationColorEnabled = value;
        }

        public bool FreshInstallation
        {
            get => VideoPersistConfiguration.FreshInstallation;
            set => VideoPersistConfiguration.FreshInstallation = value;
        }
    }
}

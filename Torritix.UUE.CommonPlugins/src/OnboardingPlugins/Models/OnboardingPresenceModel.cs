using System;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Models
{
    /// <summary>
    /// Onboarding Presence page model.
    /// </summary>
    public class OnboardingPresenceModel : IOnboardingModel
    {
        /// <inheritdoc/>
        public string Name { get; set; } = Resources.Presence_Header;

        /// <inheritdoc/>
        public string Title { get; set; } = Resources.Presence_Title;

        /// <inheritdoc/>
        public string Description { get; set; } = Resources.Presence_Description;

        /// <inheritdoc/>
        public string ImageName { get; set; } = Resources.Presence_Title;

        /// <inheritdoc/>
        public Uri ImagePath { get; set; } = new Uri(OnboardingNavigationHelper.GetApplicationBasePath() + "Presence.png", UriKind.RelativeOrAbsolute);
    }
}

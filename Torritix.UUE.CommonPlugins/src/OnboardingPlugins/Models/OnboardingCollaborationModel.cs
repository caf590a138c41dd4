using System;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Models
{
    /// <summary>
    /// Onboarding Collaboration page model.
    /// </summary>
    public class OnboardingCollaborationModel : IOnboardingModel
    {
        /// <inheritdoc/>
        public string Name { get; set; } = Resources.Collaboration_Header;

        /// <inheritdoc/>
        public string Title { get; set; } = Resources.Collaboration_Title;

        /// <inheritdoc/>
        public string Description { get; set; } = Resources.Collaboration_Description;

        /// <inheritdoc/>
        public string ImageName { get; set; } = Resources.Collaboration_Title;

        /// <inheritdoc/>
        public Uri ImagePath { get; set; } = new Uri(OnboardingNavigationHelper.GetApplicationBasePath() + "Collaboration.png", UriKind.RelativeOrAbsolute);
    }
}

/*
 * Content for the purchased-app onboarding page, taken from localized resources. ImageName reuses
 * the title string, and the image URI is built from the theme base path.
 */
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using System;
using static Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages.Resources;
namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Models
{
    public class OnboardingPurchasedAppModel : IOnboardingModel
    {
        public string Name { get; set; } = PurchasedApp_Header;

        public string Title { get; set; } = PurchasedApp_Title;

        public string Description { get; set; } = PurchasedApp_Description;

        public string ImageName { get; set; } = PurchasedApp_Title;

        /// <summary>
        /// The theme is read once when the instance is created, so a later theme change does not
        /// update this path.
        /// </summary>
        public Uri ImagePath { get; set; } = new Uri(OnboardingNavigationHelper.GetApplicationBasePath() + "PurchasedApp.png", UriKind.RelativeOrAbsolute);
    }
}

/*
 * Declares an onboarding view model contract exposing one settable, nullable current page of any
 * object type.
 */
using Torritix.UUE.UICommon.Attributes;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces
{
    [ViewModelLocator(PluginId = "{228F2B6E-628B-4708-A261-C0F180AAF8DC}")]
    public interface IOnboardingViewModel
    {
        object? CurrentPage { get; set; }
    }
}

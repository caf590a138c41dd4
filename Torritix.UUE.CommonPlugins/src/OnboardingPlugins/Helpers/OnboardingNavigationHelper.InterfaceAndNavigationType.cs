namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers
{
    /// <summary>
    /// Contract for the helper that decides which onboarding to display.
    /// </summary>
    public interface IOnboardingNavigationHelper
    {
        /// <summary>
        /// Gets the type of onboarding to display.
        /// </summary>
        OnboardingNavigationType NavigationType { get; }
    }

    /// <summary>
    /// Represents the type of onboarding to display.
    /// </summary>
    public enum OnboardingNavigationType
    {
        /// <summary>
        /// Zero is the default, so an unset value means a new install.
        /// </summary>
        NewInstall = 0,
        UpgradeFromSytaNix = 1,
        UpgradeFromRalveZa = 2,
    }
}

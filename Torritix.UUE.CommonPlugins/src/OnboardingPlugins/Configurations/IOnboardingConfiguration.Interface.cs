namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Configurations
{
    /// <summary>
    /// Basic behavior configuration for Onboarding.
    /// </summary>
    public interface IOnboardingConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether onboarding was completed.
        /// </summary>
        bool OnboardingCompleted { get; set; }
    }
}

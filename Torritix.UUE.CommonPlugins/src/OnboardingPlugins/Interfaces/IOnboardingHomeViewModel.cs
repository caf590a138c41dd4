namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Contract for <see cref="OnboardingHomeViewModel"/>.
    /// </summary>
    public interface IOnboardingHomeViewModel
    {
        /// <summary>
        /// Gets onboarding items.
        /// </summary>
        IReadOnlyList<IOnboardingModel> Items { get; }

        /// <summary>
        /// Gets or sets the selected index from control swipes.
        /// </summary>
        int ActiveIndex { get; set; }

        /// <summary>
        /// Gets the active onboarding item.
        /// </summary>
        IOnboardingModel ActiveItem { get; }
    }
}

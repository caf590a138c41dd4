namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interface to show and manage content on Upgrade onboarding.
    /// </summary>
    public interface IOnboardingUpgradeViewModel
    {
        /// <summary>
        /// Gets image path.
        /// </summary>
        public string ImagePath { get; }

        /// <summary>
        /// Gets close command.
        /// </summary>
        ICommand Close { get; }

        /// <summary>
        /// Gets navigation command.
        /// </summary>
        ICommand RequestNavigateCommand { get; }

        /// <summary>
        /// Gets or sets header content.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets description content.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets a value indicating whether network section is visible.
        /// </summary>
        public Visibility NetworkSectionVisible { get; }
    }
}

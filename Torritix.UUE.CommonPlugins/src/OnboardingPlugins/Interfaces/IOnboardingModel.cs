namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces
{
    /// <summary>
    /// One onboarding slide: its name, title, description and image.
    /// </summary>
    public interface IOnboardingModel
    {
        string Name { get; set; }

        string Title { get; set; }

        string Description { get; set; }

        string ImageName { get; set; }

        Uri ImagePath { get; set; }
    }
}

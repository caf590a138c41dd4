namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// View model command wrapper.
    /// </summary>
    public interface IHomePageViewModel
    {
        /// <summary>
        /// Gets model param from dynamic oem values.
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// Gets model id from dynamic oem values.
        /// </summary>
        string ModelId { get; }

        /// <summary>
        /// Gets LOBImageSourcePath from dynamic oem values.
        /// </summary>
        string LOBImageSourcePath { get; }

        /// <summary>
        /// Gets service tag param from dynamic oem values.
        /// </summary>
        string ServiceTag { get; }

        /// <summary>
        /// Gets getAboutMyDeviceLaunchCommand.
        /// </summary>
        ICommand AboutMyDeviceLaunchCommand { get; }

        /// <summary>
        /// Gets Get Support Launch Command.
        /// </summary>
        ICommand GetSupportLaunchCommand { get; }
    }
}

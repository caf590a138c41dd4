using System.Windows;

namespace BELVEDOR.ThickClient.Interfaces
{
    /// <summary>
    /// A plugin that adds its own section to the console's preferences page.
    /// </summary>
    public interface IPreferencePluginCustomContent
    {
        FrameworkElement PreferencesCustomContentUI { get; }

        void OnPreferencesCustomContentUnloaded();
    }
}

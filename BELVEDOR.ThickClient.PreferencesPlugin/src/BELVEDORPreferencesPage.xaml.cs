/*
 * Code-behind for a WPF user control. After loading its markup, it asks the plugin's static
 * service provider for an IPreferencesViewModel and binds that as the data context. If the
 * provider or the service is absent, DataContext stays unset.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using BELVEDOR.ThickClient.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interaction logic for BELVEDORPreferencesPage.xaml
    /// </summary>
    public partial class BELVEDORPreferencesPage : UserControl
    {
        private readonly IPreferencesViewModel _preferencesViewModel;

        public BELVEDORPreferencesPage()
        {
            this.InitializeComponent();
            _preferencesViewModel = BelvedorPreferencesPlugin.PreferencesPluginIoc?.GetService<IPreferencesViewModel>();
            if (_preferencesViewModel != null)
            {
                this.DataContext = _preferencesViewModel;
            }
        }
    }
}

/*
 * Code-behind for the consent page. It does nothing beyond loading its markup in the designer. At
 * runtime it resolves ITelemetryConsentViewModel from its plugin's static service provider and
 * binds it as DataContext, which stays unset if nothing resolves.
 */
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interaction logic for TelemetryConsentPage.xaml
    /// </summary>
    public partial class TelemetryConsentPage : UserControl
    {
        private readonly ITelemetryConsentViewModel _telemetryConsentViewModel;

        public TelemetryConsentPage()
        {
            this.InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _telemetryConsentViewModel = TelemetryConsentPagePlugin.TelemetryConsentPagePluginIoc?.GetService<ITelemetryConsentViewModel>();
            if (_telemetryConsentViewModel != null)
            {
                this.DataContext = _telemetryConsentViewModel;
            }
        }
    }
}

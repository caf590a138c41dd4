/*
 * Code-behind for the first-launch consent view. It skips the service lookup in the designer.
 * Otherwise it resolves ITelemetryConsentViewModel from its plugin's static service provider and
 * binds it as DataContext, leaving DataContext unset when nothing resolves.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interaction logic for TelemetryConsentFirstLaunch.xaml
    /// </summary>
    public partial class TelemetryConsentFirstLaunch : UserControl
    {
        private readonly ITelemetryConsentViewModel _telemetryConsentViewModel;

        public TelemetryConsentFirstLaunch()
        {
            this.InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            _telemetryConsentViewModel = TelemetryConsentFirstLaunchPlugin.TelemetryConsentFirstLaunchPluginIoc?.GetService<ITelemetryConsentViewModel>();
            if (_telemetryConsentViewModel != null)
            {
                this.DataContext = _telemetryConsentViewModel;
            }
        }
    }
}

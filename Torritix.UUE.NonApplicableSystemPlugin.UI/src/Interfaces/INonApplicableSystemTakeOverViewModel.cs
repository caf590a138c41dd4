/*
 * Contract for the takeover page's view model, exposing its two bindable commands.
 */
using System.Windows.Input;

namespace Torritix.UUE.NonApplicableSystemPlugin.UI.Interfaces
{
    public interface INonApplicableSystemTakeOverViewModel
    {
        ICommand? Close { get; set; }
        ICommand? Uninstall { get; set; }
    }
}

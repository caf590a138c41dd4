using System.Windows;

namespace Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Interfaces
{
    /// <summary>
    /// Contract exposing only the settable visibility of the power takeover screen.
    /// </summary>
    public interface IPowerTakeoverScreenViewModel
    {
        public Visibility TakeoverScreenVisibility { get; set; }
    }
}

/*
 * Contract for a view model that exposes only the settable visibility of the takeover screen.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torritix.UUE.PowerPlugin.UI.Interfaces
{
    public interface IPowerViewModel
    {
        public Visibility TakeoverScreenVisibility { get; set; }
    }
}

/*
 * Defines the start-up view model as one settable LoadedCommand.
 */
using System.Windows.Input;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    internal interface ID3StartUpViewModel
    {
        public ICommand LoadedCommand { get; set; }
    }
}

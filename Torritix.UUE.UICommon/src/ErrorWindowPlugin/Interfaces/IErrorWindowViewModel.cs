using CommunityToolkit.Mvvm.Input;

namespace Torritix.UUE.UICommon.ErrorWindowPlugin.Interfaces
{
    /// <summary>
    /// The error page's view model: its one command returns the user to the home page.
    /// </summary>
    public interface IErrorWindowViewModel
    {
        IRelayCommand ShowHomePageCommand { get; set; }

        void ShowHomePage();
    }
}

namespace Torritix.UUE.RunasAdminPlugin.UI.Views;

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.UUE.RunasAdminPlugin.UI.Interfaces;
using Torritix.UUE.UICommon.Base;

/// <summary>
/// Interaction logic for RunasAdminView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class RunasAdminView : UserControl
{
    public RunasAdminView()
    {
        InitializeComponent();
        DataContext = IocContainer.GetService<IRunasAdminViewModel>();

        // Set the focus on parent window, when windows loads,
        // So that we clear the focus from last view when applicaiton is loaded.
        Loaded += (s, e) =>
        {
            // Clears the focused element of the page's focus scope, so focus left from the last
            // view does not carry onto this page.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope((DependencyObject)e.OriginalSource), null);
            Keyboard.ClearFocus();
        };
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => (DataContext as IRunasAdminViewModel)?.Close();
}

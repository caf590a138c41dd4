/*
 * Code-behind for the page the plugin shows; the constructor only loads the content defined in
 * XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.VideoPlugin.UI.Views;

[ExcludeFromCodeCoverage]
public partial class VideoMainView : UserControl
{
    public VideoMainView()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind for the sticky banner user control; its constructor only builds the layout declared
 * in the matching XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PowerPlugin.UI.StickyBanners.Views;

/// <summary>
/// Interaction logic for StickyBannerView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class StickyBannerView : UserControl
{
    public StickyBannerView()
    {
        InitializeComponent();
    }
}

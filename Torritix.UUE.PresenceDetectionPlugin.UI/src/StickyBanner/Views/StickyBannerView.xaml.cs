/*
 * A user control whose code-behind only loads its markup and defines two bindable command slots,
 * CloseCommand and HyperLinkCommand. The control runs no logic of its own, so whatever happens on
 * close or on link activation comes from the commands the host assigns to it.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.UUE.PresenceDetectionPlugin.UI.ViewModels;



namespace Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Views {
    /// <summary>
    /// Interaction logic for StickyBannerView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class StickyBannerView : UserControl
    {
        public StickyBannerView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so the value is null until the host sets or binds it, and
        /// the same holds for HyperLinkCommandProperty.
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(StickyBannerView));

        public ICommand CloseCommand
        {
            get => (ICommand)this.GetValue(CloseCommandProperty);
            set => this.SetValue(CloseCommandProperty, value);
        }

        public static readonly DependencyProperty HyperLinkCommandProperty =
            DependencyProperty.Register("HyperLinkCommand", typeof(ICommand), typeof(StickyBannerView));

        public ICommand HyperLinkCommand
        {
            get => (ICommand)this.GetValue(HyperLinkCommandProperty);
            set => this.SetValue(HyperLinkCommandProperty, value);
        }
    }
}

/*
 * Code-behind for a user control; its constructor only builds the content from XAML via
 * InitializeComponent, and no other logic, state or event handling is defined here.
 */
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Interfaces;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Model;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.VideoPlugin.UI.DolbyVision.Views
{
    [ExcludeFromCodeCoverage]
    public partial class DolbyVisionView : UserControl
    {
        public DolbyVisionView()
        {
            InitializeComponent();
        }
    }
}

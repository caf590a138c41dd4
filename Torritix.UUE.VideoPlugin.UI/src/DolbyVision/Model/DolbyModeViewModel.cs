/*
 * Holds one Dolby Vision mode for a list: name, key, description, a Selected flag that raises
 * change notices through SetProperty, and active and inactive icons fetched by Name on every read
 * rather than stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.UUE.VideoPlugin.UI.Helpers;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;

namespace Torritix.UUE.VideoPlugin.UI.DolbyVision.Model
{
    public class DolbyModeViewModel : ObservableObject
    {
        private bool _selected;

        public string Name { get; set; } = null!;
        public string Key { get; set; } = null!;

        public ImageSource? IconActive => ResourceHelper.GetIcon(Name, true);
        public ImageSource? IconInactive => ResourceHelper.GetIcon(Name, false);
        public string? Description { get; set; }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        /// <summary>
        /// Returns empty text, so nothing shows wherever the item is turned into a string.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Empty;
        }
    }
}

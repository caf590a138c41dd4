/*
 * Wraps a ColorProfileMode for binding. The constructor takes Id, Name, Features and Selected from
 * the model. Only Selected and ResetRequired raise PropertyChanged through SetProperty, so only
 * changes to those two reach bound controls.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.UUE.VideoPlugin.Core.Models;

namespace Torritix.UUE.VideoPlugin.UI.ColorProfiles.ViewModels
{
    public class ColorProfileModeViewModel : ObservableObject
    {
        private bool _selected;
        private bool _resetRequired;

        public int Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<ColorProfileFeature> Features { get; set; }

        public bool Selected
        {
            get => _selected;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref _selected, value);
        }
        
        public ColorProfileModeViewModel(ColorProfileMode mode)
        {
            Id = mode.Id;
            Name = mode.Name;
            Features = mode.Features;
            Selected = mode.Selected;
        }

        /// <summary>
        /// Not taken from the model, so it starts false on every new instance.
        /// </summary>
        public bool ResetRequired
        {
            get => _resetRequired;
            set => SetProperty(ref _resetRequired, value);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Empty;
        }
    }
}

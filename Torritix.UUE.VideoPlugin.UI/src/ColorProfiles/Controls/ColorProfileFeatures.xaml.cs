/*
 * Turns slider interaction in the color profile features panel into VCP updates on the
 * ColorProfilesViewModel, keyed by an integer VCP code held in each slider's Tag. Live value
 * changes are forwarded with updateCurrentMode false, while arrow-key releases and track mouse
 * releases commit with true. Mouse releases commit only when the value differs from the last one
 * recorded in slidervalue, which Slider_Loaded seeds and Slider_Unloaded empties.
 */
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.UI.ColorProfiles.ViewModels;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Torritix.UUE.VideoPlugin.UI.ColorProfiles.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class ColorProfileFeatures : UserControl
    {
        /// <summary>
        /// Track of the most recently loaded slider; Slider_Unloaded detaches from this one only.
        /// </summary>
        private Track? _sliderTrack;
        /// <summary>
        /// Last committed integer value per VCP code, used to skip mouse releases that did not move
        /// the thumb.
        /// </summary>
        private Dictionary<int, int> slidervalue;

        public ColorProfileFeatures()
        {
            slidervalue = new Dictionary<int, int>();
            InitializeComponent();
        }

        private void Slider_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Only arrow keys commit; other keys such as Tab leave the event unhandled.
            if (Key.Up != e.Key && Key.Left != e.Key && Key.Down != e.Key && Key.Right != e.Key)
            {
                return;
            }

            e.Handled = true;
            var slider = (Slider)sender;
            // Tag must hold a boxed int or the cast throws.
            int vcpId = (int)slider.Tag;
            // The double value is truncated, so 42.7 becomes 42.
            int newValue = (int)slider.Value;
            UpdateSliderValueChanges(vcpId, newValue, true);
        }
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                Track tmp = slider.Template.FindName("PART_Track", slider) as Track;
                if (tmp != null)
                {
                    _sliderTrack = tmp;

                    int vcpId = (int)_sliderTrack.TemplatedParent.GetValue(TagProperty);
                    // Inserts or overwrites, so reloading a slider resets its baseline to the
                    // current value.
                    if (!slidervalue.TryAdd(vcpId, (int)_sliderTrack.Value))
                    {
                        slidervalue[vcpId] = (int)_sliderTrack.Value;
                    }

                    _sliderTrack.PreviewMouseUp += Track_PreviewMouseUp;
                }
            }
        }
        private void Slider_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_sliderTrack != null)
            {
                slidervalue.Clear();
                _sliderTrack.PreviewMouseUp -= Track_PreviewMouseUp;
            }
        }
        private void Track_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var track = (Track)sender;
            int vcpId = (int)track.TemplatedParent.GetValue(TagProperty);
            int newValue = (int)track.Value;

            // Relies on Slider_Loaded having stored this code. With a stored 50, releasing at 50
            // sends nothing, while releasing at 60 stores and commits 60.
            if (slidervalue[vcpId] != newValue)
            {
                slidervalue[vcpId] = newValue;
                UpdateSliderValueChanges(vcpId, newValue, true);
            }
        }
        private void CustomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;
            if (slider != null)
            {
                Track tmp = slider.Template.FindName("PART_Track", slider) as Track;
                int vcpId = (int)tmp.TemplatedParent.GetValue(TagProperty);
                int newValue = (int)tmp.Value;
                // Fires for every intermediate value while dragging, so these updates leave the
                // current mode unchanged.
                UpdateSliderValueChanges(vcpId, newValue, false);
            }
        }
        private void UpdateSliderValueChanges(int vcpId, int value, bool updateCurrentMode)
        {
            // The int is cast to the VCP enum unchecked, and the update is dropped when
            // DataContext is not a ColorProfilesViewModel.
            ColorProfileWin32.VCP vcp = (ColorProfileWin32.VCP)vcpId;

            if (DataContext is ColorProfilesViewModel vm)
            {
                vm.UpdateSliderChanges(vcp, value, updateCurrentMode);
            }
        }
    }
}

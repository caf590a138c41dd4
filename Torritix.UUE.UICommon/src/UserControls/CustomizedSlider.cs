/*
 * A two-thumb range slider that places its thumbs and a selection-range element on a Canvas by
 * Canvas.Left. Changes to SelectionStart or SelectionEnd run a metadata callback that repositions
 * them, and ArrangeOverride does the same with the final width and attaches the drag handlers.
 * Dragging converts a thumb's pixel position back to a value snapped to TickFrequency, clamped to
 * the range, and keeps SelectionEnd minus SelectionStart at least Deadband. The template parts
 * PART_LEFT_RANGE, PART_RIGHT_RANGE, PART_Track and PART_SelectionRange come from OnApplyTemplate.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Slider with a selection range set by two thumbs.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CustomizedSlider : Slider
    {
        /// <summary>
        /// Set in OnApplyTemplate; they stay null when the template lacks them, and the methods
        /// that use a missing part skip their work.
        /// </summary>
        private Thumb _thumbLeft;
        private Thumb _thumbRight;
        private FrameworkElement _selectionRangeElement;

        /// <summary>
        /// Static field initializers run before this body, so Callback is already assigned though
        /// declared below. The override for this type makes each SelectionStart or SelectionEnd
        /// change reposition the thumbs and the range element.
        /// </summary>
        static CustomizedSlider()
        {
            SelectionEndProperty.OverrideMetadata(typeof(CustomizedSlider), new FrameworkPropertyMetadata(Callback));
            SelectionStartProperty.OverrideMetadata(typeof(CustomizedSlider), new FrameworkPropertyMetadata(Callback));
        }

        private static readonly PropertyChangedCallback Callback = new PropertyChangedCallback(SetProperty);
        /// <summary>
        /// Minimum gap, in value units, the drag handlers keep between SelectionStart and
        /// SelectionEnd; defaults to 1.
        /// </summary>
        public static readonly DependencyProperty DeadbandProperty = DependencyProperty.Register("Deadband", typeof(int), typeof(CustomizedSlider), new PropertyMetadata(1));

        /// <summary>
        /// Gets or sets the deadband of the two properties of the slider
        /// </summary>
        public int Deadband
        {
            get
            {
                return (int)GetValue(DeadbandProperty);
            }
            set
            {
                SetValue(DeadbandProperty, value);
            }
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            _thumbLeft = GetTemplateChild("PART_LEFT_RANGE") as Thumb;
            _thumbRight = GetTemplateChild("PART_RIGHT_RANGE") as Thumb;
            Track = GetTemplateChild("PART_Track") as Track;
            _selectionRangeElement = GetTemplateChild("PART_SelectionRange") as FrameworkElement;
            base.OnApplyTemplate();
        }

        private static void SetProperty(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is CustomizedSlider slider)
            {
                // A null width makes SetPosition use ActualWidth, the width from the last layout
                // pass.
                slider.SetPosition(null);
                slider.UpdateSelectionRangeElementPositionAndSize();
            }
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_thumbLeft != null && _thumbRight != null)
            {
                // Uses the width being arranged, since ActualWidth is only updated after this
                // pass.
                SetPosition(finalSize.Width);
                UpdateSelectionRangeElementPositionAndSize();
                // Removing before adding keeps exactly one handler per thumb though arrange runs
                // many times; removing a handler that was never added does nothing.
                _thumbLeft.DragDelta -= thumbLeft_DragDelta;
                _thumbRight.DragDelta -= thumbRight_DragDelta;
                _thumbLeft.DragDelta += thumbLeft_DragDelta;
                _thumbRight.DragDelta += thumbRight_DragDelta;
            }

            return base.ArrangeOverride(finalSize);
        }

        private void SetPosition(double? width)
        {
            if (!IsSelectionRangeEnabled || _thumbLeft is null || _thumbRight is null)
            {
                return;
            }

            // Maps value to pixels: with range 0..100, width 200 and SelectionStart 25, val is 50
            // and the left thumb's Canvas.Left becomes 42; the drag handlers add the same 8 back.
            // Maximum equal to Minimum divides by zero, giving an infinite or NaN position rather
            // than an exception.
            var val = (SelectionStart - Minimum) * (width ?? ActualWidth) / (Maximum - Minimum);
            Canvas.SetLeft(_thumbLeft, val - 8);
            val = (SelectionEnd - Minimum) * (width ?? ActualWidth) / (Maximum - Minimum);
            Canvas.SetLeft(_thumbRight, val - 8);
        }

        private void thumbLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_thumbLeft != null && _thumbRight != null)
            {
                double xLeft = Canvas.GetLeft(_thumbLeft);
                double xRight = Canvas.GetLeft(_thumbRight);

                // Accepts a step only while the thumb's new left edge stays right of 0 and left of
                // the right thumb; otherwise the step is ignored.
                if ((xLeft + e.HorizontalChange < xRight) && (xLeft + e.HorizontalChange > 0))
                {
                    // Snaps to TickFrequency and clamps between Minimum and Maximum minus
                    // Deadband. With range 0..100, width 200, tick 5 and a thumb center at x 47,
                    // the value is round(23.5 / 5) * 5 = 25.
                    SelectionStart = Math.Min(Maximum - Deadband, Math.Max(Minimum, (Math.Round(((double)(xLeft + e.HorizontalChange + 8) / ActualWidth * (Maximum - Minimum)) / TickFrequency)) * TickFrequency + Minimum));
                    // Keeps the deadband by pushing the end up: with Deadband 1 and SelectionEnd
                    // 25, a new start of 25 moves the end to 26.
                    if (SelectionEnd - SelectionStart < Deadband)
                    {
                        SelectionEnd = SelectionStart + Deadband;
                    }

                    // Each assignment above already ran the property callback; these calls lay out
                    // once more with both values final.
                    SetPosition(null);
                    UpdateSelectionRangeElementPositionAndSize();
                }
            }
        }

        /// <summary>
        /// Set from PART_Track in OnApplyTemplate; while null, the range element is sized to zero
        /// width.
        /// </summary>
        internal Track Track { get; set; }

        private void UpdateSelectionRangeElementPositionAndSize()
        {
            // parentSize stays zero here, so the pixel scale is the track width over the value
            // range and the left offset adds nothing.
            Size trackSize = new Size(0.0, 0.0);
            Size parentSize = new Size(0.0, 0.0);
            if (SelectionStart > SelectionEnd || !IsSelectionRangeEnabled)
            {
                return;
            }

            double distanceFromMinMax = Maximum - Minimum;

            if (_selectionRangeElement is null)
            {
                return;
            }

            if (Track != null)
            {
                trackSize = Track.RenderSize;
            }

            // Example: track width 200, range 0..100 and selection 20..60 give 2 pixels per unit,
            // a width of 80 and a left of 40.
            double pixelsPerUnit = Math.Max(0, (trackSize.Width - parentSize.Width) / distanceFromMinMax);
            _selectionRangeElement.Width = (SelectionEnd - SelectionStart) * pixelsPerUnit;
            Canvas.SetLeft(_selectionRangeElement, (parentSize.Width * .5) + (Math.Max(SelectionStart - Minimum, 0) * pixelsPerUnit));
        }

        private void thumbRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_thumbLeft != null && _thumbRight != null)
            {
                double xLeft = Canvas.GetLeft(_thumbLeft);
                double xRight = Canvas.GetLeft(_thumbRight);

                // Mirrors the left handler: the new position must stay right of the left thumb and
                // below ActualWidth, and the value is snapped to TickFrequency and clamped between
                // Minimum plus Deadband and Maximum.
                if ((xRight + e.HorizontalChange > xLeft) && (xRight + e.HorizontalChange < ActualWidth))
                {
                    SelectionEnd = Math.Max(Minimum + Deadband, Math.Min(Maximum, (Math.Round(((double)(xRight + e.HorizontalChange + 8) / ActualWidth * (Maximum - Minimum)) / TickFrequency)) * TickFrequency + Minimum));
                    // Pulls the start down to keep the deadband: a new end of 30 with start 30 and
                    // Deadband 1 sets the start to 29.
                    if (SelectionEnd - SelectionStart < Deadband)
                    {
                        SelectionStart = SelectionEnd - Deadband;
                    }

                    SetPosition(null);
                    UpdateSelectionRangeElementPositionAndSize();
                }
            }
        }

        /// <inheritdoc/>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomizedSliderAutomationPeer(this);
        }
    }
}

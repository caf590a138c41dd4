/*
 * Framework double slider with its own style key and a localized automation peer; each time the
 * template is applied it finds every RepeatButton and Thumb in its visual tree and sets them to
 * report as offscreen to UI Automation.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Torritix.Client.Framework.UX.WPF.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomUXDoubleSlider : UXDoubleSlider
    {
        private IEnumerable<Control> _controls;

        static CustomUXDoubleSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomUXDoubleSlider), new FrameworkPropertyMetadata(typeof(CustomUXDoubleSlider)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomUXDoubleSliderAutomationPeer(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This is a lazy iterator: the tree is searched as the loop runs, and again if
            // _controls is enumerated later.
            _controls = FindInnerControls(this);

            if (_controls != null)
            {
                foreach (var control in _controls)
                {
                    AutomationProperties.SetIsOffscreenBehavior(control, IsOffscreenBehavior.Offscreen);
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under depObj; matches are yielded in tree order
        /// and their own children are searched too, so nested parts are found.
        /// </summary>
        private IEnumerable<Control> FindInnerControls(DependencyObject depObj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && (child is RepeatButton || child is Thumb))
                {
                    // RepeatButton and Thumb both derive from Control, so this cast yields a
                    // non-null value.
                    yield return child as Control;
                }

                if (child != null)
                {
                    foreach (var childObj in FindInnerControls(child))
                    {
                        yield return childObj;
                    }
                }
            }
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
        }
    }
}

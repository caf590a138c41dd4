/*
 * Framework slider with its own style key that, on each template application, marks every
 * RepeatButton and Thumb in its visual tree as offscreen to UI Automation; unlike the double
 * slider, it does not replace the automation peer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Torritix.Client.Framework.UX.WPF.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomUXSlider : UXSlider
    {
        static CustomUXSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomUXSlider), new FrameworkPropertyMetadata(typeof(CustomUXSlider)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Enumerated once, right away; a template without such parts yields nothing and the
            // loop does no work.
            var controls = FindInnerControls(this);

            if (controls != null)
            {
                foreach (var control in controls)
                {
                    AutomationProperties.SetIsOffscreenBehavior(control, IsOffscreenBehavior.Offscreen);
                }
            }
        }

        /// <summary>
        /// Same depth-first walk as in CustomUXDoubleSlider: every match is yielded before its own
        /// descendants are searched.
        /// </summary>
        private IEnumerable<Control> FindInnerControls(DependencyObject depObj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && (child is RepeatButton || child is Thumb))
                {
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
    }
}

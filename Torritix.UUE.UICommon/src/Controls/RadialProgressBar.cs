/*
 * A ProgressBar whose only change is a default style key of its own type, so its look comes from
 * that style.
 */
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class RadialProgressBar : ProgressBar
    {
        static RadialProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadialProgressBar), new System.Windows.FrameworkPropertyMetadata(typeof(RadialProgressBar)));
        }
    }
}

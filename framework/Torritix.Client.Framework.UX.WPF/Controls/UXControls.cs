using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Torritix.Client.Framework.UX.WPF.Controls
{
    /// <summary>
    /// The console's content host (a themed <see cref="ContentControl"/>).
    /// </summary>
    public class UXContentControl : ContentControl
    {
    }

    /// <summary>
    /// The console's text block.
    /// </summary>
    public class UXTextBlock : TextBlock
    {
    }

    /// <summary>
    /// The console's tool tip.
    /// </summary>
    public class UXToolTip : ToolTip
    {
    }

    /// <summary>
    /// The console's rich text box.
    /// </summary>
    public class UXRichTextBox : RichTextBox
    {
    }

    /// <summary>
    /// Where a <see cref="UXFlyout"/> opens against its placement target.
    /// </summary>
    public enum PlacementArea
    {
        Bottom,
        Top,
        Left,
        Right,
        Center,
        CenterRight,
        CenterLeft
    }

    /// <summary>
    /// A flyout (popup) placed against a target element.
    /// </summary>
    public class UXFlyout : Popup
    {
        private PlacementArea _placement;

        public new PlacementArea Placement
        {
            get => _placement;
            set
            {
                _placement = value;
                base.Placement = value switch
                {
                    PlacementArea.Top => PlacementMode.Top,
                    PlacementArea.Left => PlacementMode.Left,
                    PlacementArea.Right => PlacementMode.Right,
                    PlacementArea.Bottom => PlacementMode.Bottom,
                    _ => PlacementMode.Center
                };
            }
        }

        /// <summary>
        /// Closes the flyout when it loses focus.
        /// </summary>
        public bool AutoClose
        {
            get => !StaysOpen;
            set => StaysOpen = !value;
        }
    }

    /// <summary>
    /// The look of a UX button: a toggle button not yet chosen, or the chosen one.
    /// </summary>
    public enum UXButtonType
    {
        primary,
        secondary,
        togglebutton,
        selected
    }
}

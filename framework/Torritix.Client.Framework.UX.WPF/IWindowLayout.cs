using System.Windows;
using Torritix.Client.Framework.UX.WPF.Controls;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// The parts of the console window plugins place their views against.
    /// </summary>
    public interface IWindowLayout
    {
        /// <summary>
        /// The header bar at the top of the window.
        /// </summary>
        UXMasthead Masthead { get; }

        /// <summary>
        /// The frame the pages are shown in.
        /// </summary>
        FrameworkElement Frame { get; }
    }

    /// <summary>
    /// An entry of a content's overflow menu.
    /// </summary>
    public class ActionEntry
    {
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torritix.Client.Framework.UX.WPF;

namespace BELVEDOR.ThickClient.Interfaces
{
    /// <summary>
    /// A tile of the older home-page tile list.
    /// </summary>
    [Obsolete("This class is deprecated and will be removed in a future release. Please use BasicTileModel")]
    public class TileModel
    {
        public string TitleText { get; set; }
    }

    /// <summary>
    /// A home-page tile: title, subtitle, icons and the command a click runs.
    /// </summary>
    public class BasicTileModel
    {
        public BasicTileModel(string title, string subTitle, Geometry icon, Geometry actionIcon, ICommand command)
        {
            Title = title;
            SubTitle = subTitle;
            Icon = icon;
            ActionIcon = actionIcon;
            Command = command;
        }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public Geometry Icon { get; set; }

        public Geometry ActionIcon { get; set; }

        public ICommand Command { get; set; }

        public string AutomationId { get; set; }
    }

    /// <summary>
    /// A home-page suggestion: title, button text, description, icons and the command the button runs.
    /// </summary>
    public class SuggestionModel
    {
        public SuggestionModel(string title, string buttonTitle, string description, Geometry icon, ICommand command)
        {
            Title = title;
            ButtonTitle = buttonTitle;
            Description = description;
            Icon = icon;
            Command = command;
        }

        public string Title { get; set; }

        public string ButtonTitle { get; set; }

        public string Description { get; set; }

        public Geometry Icon { get; set; }

        public Geometry ButtonIcon { get; set; }

        public ICommand Command { get; set; }

        public string AutomationId { get; set; }
    }

    /// <summary>
    /// The system overview element shown at the top of the home page.
    /// </summary>
    public class SystemOverviewModel
    {
        public SystemOverviewModel(FrameworkElement content)
        {
            Content = content;
        }

        public FrameworkElement Content { get; }
    }

    /// <summary>
    /// The kinds of icon the console frame shows for a page.
    /// </summary>
    public enum UXFrameIconType
    {
        None,
        HelpIcon,
        CustomIcon
    }

    /// <summary>
    /// An icon a page plugin shows in the console frame.
    /// </summary>
    public class ConsoleIconModel
    {
        public ICommand IconClickCommand { get; set; }

        public string NarrationText { get; set; }

        public string TooltipText { get; set; }

        public Geometry CustomIcon { get; set; }

        public UXFrameIconType IconType { get; set; }
    }
}

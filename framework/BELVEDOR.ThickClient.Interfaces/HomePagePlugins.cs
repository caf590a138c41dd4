using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Torritix.Client.Framework.UX.WPF;

namespace BELVEDOR.ThickClient.Interfaces
{
    /// <summary>
    /// The home-page tile host.
    /// </summary>
    public interface IBasicTilePlugin : IThickClientPlugin
    {
        Task<bool> AddTileAsync(BasicTileModel basicTileModel, int priority);

        Task<bool> RemoveTileAsync(BasicTileModel basicTileModel);

        Task<bool> TileExistsAsync(BasicTileModel basicTileModel);
    }

    /// <summary>
    /// The home-page suggestion host.
    /// </summary>
    public interface ISuggestionPlugin : IThickClientPlugin
    {
        Task<bool> AddSuggestionAsync(SuggestionModel suggestionModel, int position);

        Task<bool> RemoveSuggestionAsync(SuggestionModel suggestionModel);

        Task<bool> SuggestionExistsAsync(SuggestionModel suggestionModel);
    }

    /// <summary>
    /// The home page's system overview host; its content is set once.
    /// </summary>
    public interface ISystemOverviewPlugin : IThickClientPlugin
    {
        bool AlreadySet { get; }

        Task<bool> SetAsync(SystemOverviewModel systemOverviewModel);
    }

    /// <summary>
    /// Why an in-app notification closed.
    /// </summary>
    public enum InAppNotificationCloseReason
    {
        Timeout,
        UserClosed,
        ProgrammaticClose
    }

    /// <summary>
    /// Called when an in-app notification closes.
    /// </summary>
    public delegate void InAppNotificationClosed(InAppNotificationCloseReason reason);

    /// <summary>
    /// A timed notification flyout over the console window.
    /// </summary>
    public interface IInAppNotificationPlugin : IThickClientPlugin
    {
        bool IsOpen { get; }

        Task<bool> OpenAsync(FrameworkElement content, InAppNotificationClosed function, int duration = 10);

        Task<bool> CloseAsync();
    }

    /// <summary>
    /// An action offered with a piece of layout content (a notification's buttons).
    /// </summary>
    public interface ICorrelatedAction
    {
    }

    /// <summary>
    /// Content a plugin hands a layout coordinator, named by its owner (the plugin id).
    /// </summary>
    public interface ILayoutCoordinatorContent
    {
        string Subject { get; }

        string MessageClass { get; }

        Guid Owner { get; }

        ObservableCollection<ICorrelatedAction> Actions { get; }

        FrameworkElement Content { get; }
    }

    /// <summary>
    /// Content that goes before the other content of a coordinator.
    /// </summary>
    public interface IHighPriorityContent
    {
    }

    /// <summary>
    /// Plain layout-coordinator content: an element and its owner.
    /// </summary>
    public class LayoutCoordinatorContent : ILayoutCoordinatorContent
    {
        public LayoutCoordinatorContent(FrameworkElement content, Guid owner)
        {
            Content = content;
            Owner = owner;
        }

        public string Subject { get; set; }

        public string MessageClass { get; set; }

        public Guid Owner { get; }

        public ObservableCollection<ICorrelatedAction> Actions { get; set; }

        public FrameworkElement Content { get; }
    }

    /// <summary>
    /// Lays out content of the plugins whose ids it accepts.
    /// </summary>
    public interface ILayoutCoordinator<T> : IThickClientPlugin, IConsoleStartStopPlugin
        where T : ILayoutCoordinatorContent
    {
        IEnumerable<Guid> AcceptedContentIds { get; }

        Task<bool> AddContentAsync(T layoutCoordinatorContent);

        Task<bool> RemoveContentAsync(Guid contentId);

        Task<bool> WillAcceptContentAsync(Guid contentId);
    }
}

namespace BELVEDOR.ThickClient.CorePlugins;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

using Microsoft.Extensions.DependencyInjection;

using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// Represents the content to be displayed by the notification management service.
/// </summary>
public class NotificationLayoutCoordinatorContent : ILayoutCoordinatorContent, IHighPriorityContent
{
    // ReSharper disable once MemberCanBePrivate.Global
    /// <inheritdoc />
    public string? Subject { get; }

    /// <inheritdoc />
    public string? MessageClass { get; }

    /// <inheritdoc />
    public Guid Owner { get; }

    /// <inheritdoc />
    public ObservableCollection<ICorrelatedAction>? Actions { get; }

    /// <inheritdoc />
    public FrameworkElement? Content { get; }

    /// <inheritdoc />
    public string? IconData { get; }

    /// <inheritdoc />
    public IEnumerable<ActionEntry>? OverflowActionEntries { get; }

    /// <summary>
    /// Initializes a new instance of the NotificationLayoutCoordinatorContent class.
    /// </summary>
    /// <param name="content">The FrameworkElement content to be displayed in the notification</param>
    /// <param name="subject">In the context of the notification management layout coordinator only the first character of the subject is used.</param>
    /// <param name="messageClass">The message class to be displayed</param>
    /// <param name="owner">
    /// The plugin identifier that is currently trying to display content.
    /// Note: The Layout Coordinator needs to know what plugin content source is trying to display on the Layout Coordinator.
    /// You must provide the plugin identifier so that the framework can retrieve your plugin logo from the plugin catalog to display on the Layout Coordinator.
    /// </param>
    /// <param name="iconData">The icon to display in masthead</param>
    /// <param name="actions">List of the ICorrelatedActions to be displayed on the notification surface</param>
    /// <param name="overflowActionEntries">The list of action entries to be display in overflow menu</param>
    public NotificationLayoutCoordinatorContent(
            FrameworkElement? content,
            string? subject,
            Guid owner,
            string iconData,
            string? messageClass = null,
            ObservableCollection<ICorrelatedAction>? actions = null,
            IEnumerable<ActionEntry>? overflowActionEntries = null)
    {
        // All values are stored as given, and none are validated. IconData is the only parameter
        // without a default.
        this.Content = content;
        this.Subject = subject;
        this.Owner = owner;
        this.Actions = actions;
        this.IconData = iconData;
        this.MessageClass = messageClass;
        this.OverflowActionEntries = overflowActionEntries;
    }
}

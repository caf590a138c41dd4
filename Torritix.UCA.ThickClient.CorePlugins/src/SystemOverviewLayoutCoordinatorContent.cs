namespace BELVEDOR.ThickClient.CorePlugins;

using System;
using System.Collections.ObjectModel;
using System.Windows;

using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// Content to be displayed by the magic behaviour layout coordinator content
/// </summary>
public class SystemOverviewLayoutCoordinatorContent : ILayoutCoordinatorContent
{
    /// <summary>
    /// Gets the contents of the Content id
    /// </summary>
    public Guid Owner { get; private set; }

    /// <inheritdoc />
    public string? Subject { get; private set; }
    
    /// <inheritdoc />
    public string? MessageClass { get; private set; }

    /// <inheritdoc />
    public ObservableCollection<ICorrelatedAction>? Actions { get; private set; }

    /// <inheritdoc />
    public FrameworkElement? Content { get; private set; }
    
    /// <summary>
    /// Initializes a new instance of the SystemOverviewLayoutCoordinatorContent class.
    /// </summary>
    /// <param name="content">The FrameworkElement content to be displayed on the layout coordinator.</param>
    /// <param name="owner">
    /// The plugin identifier that is currently trying to display content.
    /// Note: The Layout Coordinator needs to know what plugin content source is trying to display on the Layout Coordinator.  
    /// You must provide the plugin identifier so that the framework can retrieve your plugin logo from the plugin catalog to display on the Layout Coordinator.
    /// </param>
    public SystemOverviewLayoutCoordinatorContent(
            FrameworkElement? content,
            Guid owner)
    {
        // Both values are stored as given. The owner Guid is what coordinators use to identify the
        // source plugin.
        Content = content;
        Owner = owner;
    }
}

using BELVEDOR.ThickClient.CorePlugins;
using BELVEDOR.ThickClient.Interfaces;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;

namespace ThickClient.Tests;

public class CorePluginsTests
{
    /// <summary>A home-page layout that accepts the given content ids.</summary>
    private sealed class Layout : ILayoutCoordinator<ILayoutCoordinatorContent>
    {
        public Layout(params string[] ids) => AcceptedContentIds = ids.Select(Guid.Parse).ToArray();
        public IEnumerable<Guid> AcceptedContentIds { get; }
        public Task<bool> AddContentAsync(ILayoutCoordinatorContent layoutCoordinatorContent) => Task.FromResult(true);
        public Task<bool> RemoveContentAsync(Guid contentId) => Task.FromResult(true);
        public Task<bool> WillAcceptContentAsync(Guid contentId) => Task.FromResult(AcceptedContentIds.Contains(contentId));
        public void OnStartPlugin() { }
        public void OnStopPlugin() { }
    }

    private static async Task UntilRunning(Func<Task> call)
    {
        for (var i = 0; ; i++)
        {
            try
            {
                await call();
                return;
            }
            catch (InvalidOperationException) when (i < 200)
            {
                await Task.Delay(10);
            }
        }
    }

    // The models' constructors take WPF geometries, which do not load here; their text is all these tests need.
    private static SuggestionModel Suggestion(string title)
    {
        var model = (SuggestionModel)RuntimeHelpers.GetUninitializedObject(typeof(SuggestionModel));
        model.Title = title;
        return model;
    }

    [Fact]
    public async Task SuggestionHost_RefusesUntilALayoutAcceptsIt_ThenKeepsSuggestionsInPositionOrder()
    {
        var console = new FakeConsole();
        var host = new SuggestionPlugin(console, console, new InlineDispatcher());
        var first = Suggestion("first");
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.AddSuggestionAsync(first, 10));

        console.Announce(new Layout("{b7d818af-ae65-4720-bb0e-d32ccfb88046}"));
        await UntilRunning(() => host.SuggestionExistsAsync(first));
        var late = Suggestion("late");
        var second = Suggestion("second");
        Assert.True(await host.AddSuggestionAsync(late, 20));
        Assert.True(await host.AddSuggestionAsync(first, 10));
        Assert.True(await host.AddSuggestionAsync(second, 10));

        var models = SuggestionPlugin.SuggestionPluginIoc.GetService<ISuggestionPluginViewModel>().SuggestionModels;
        Assert.Equal(new[] { "first", "second", "late" }, models.Select(m => m.Item.Title));
        Assert.True(await host.RemoveSuggestionAsync(second));
        Assert.False(await host.SuggestionExistsAsync(second));
    }

    [Fact]
    public async Task TileHost_AddsAndRemovesTilesOnceALayoutAcceptsIt()
    {
        var console = new FakeConsole();
        var host = new BasicTilePlugin(console, console, new InlineDispatcher());
        var tile = (BasicTileModel)RuntimeHelpers.GetUninitializedObject(typeof(BasicTileModel));
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.AddTileAsync(tile, 305));

        console.Announce(new Layout("{6438e451-5b3f-489e-ad00-4cf566e85c6a}"));
        await UntilRunning(() => host.TileExistsAsync(tile));
        Assert.True(await host.AddTileAsync(tile, 305));
        Assert.True(await host.TileExistsAsync(tile));
        Assert.True(await host.RemoveTileAsync(tile));
        Assert.False(await host.TileExistsAsync(tile));
        await Assert.ThrowsAsync<ArgumentNullException>(() => host.AddTileAsync(null, 1));
    }
}

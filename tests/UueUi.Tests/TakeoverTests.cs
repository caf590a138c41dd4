using Torritix.UUE.HeadlessModePlugin.UI;
using Torritix.UUE.HeadlessModePlugin.UI.Interfaces;
using Torritix.UUE.NonApplicableSystemPlugin.UI;
using Torritix.UUE.NonApplicableSystemPlugin.UI.Interfaces;
using Torritix.UUE.UICommon.Base;

namespace UueUi.Tests;

// The takeover plugins decide from an HKLM flag; off Windows the read fails, the plugin logs it and queues no page.
// Either way the view finds the view model the plugin registered.
public class TakeoverTests
{
    [Fact]
    public void NonApplicableSystem_RegistersItsViewModel_AndQueuesNoPageWithoutTheFlag()
    {
        var pages = new FakePages();
        var log = new ListLog();

        _ = new NonApplicableSystemPlugin(null, log, pages);

        var viewModel = IocContainer.GetService<INonApplicableSystemTakeOverViewModel>();
        Assert.NotNull(viewModel?.Close);
        Assert.NotNull(viewModel.Uninstall);
        Assert.Empty(pages.Queued);
        Assert.Contains(log.Lines, l => l.StartsWith("NonApplicableSystemPlugin"));
    }

    [Fact]
    public void HeadlessMode_RegistersItsViewModel_AndQueuesNoPageWithoutTheFlag()
    {
        var pages = new FakePages();
        var log = new ListLog();

        _ = new HeadlessModePlugin(null, null, pages, log, pages);

        Assert.NotNull(IocContainer.GetService<IHeadlessModeTakeOverViewModel>()?.Close);
        Assert.Empty(pages.Queued);
        Assert.Contains(log.Lines, l => l.StartsWith("HeadlessModePlugin"));
    }
}

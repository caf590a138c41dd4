using System.Resources;
using BELVEDOR.ThickClient.Interfaces;
using BELVEDOR.ThickClient.UserGuidesPlugin;
using Torritix.Client.Framework.UX.WPF;

namespace ThickClient.Tests;

[Collection("LocalizationManager")]
public class GearMenuTests
{
    private sealed class GearMenu : IGearMenu
    {
        public GearMenuItem Item { get; private set; }
        public void AddGearMenuItem(GearMenuItem item, int position) => Item = item;
        public IReadOnlyList<GearMenuItem> GearMenuItems => new[] { Item };
    }

    /// <summary>The running language's strings: here the user guide "URL" is a script that records it was opened.</summary>
    private sealed class Localized : ResourceManager
    {
        private readonly string _userGuideUrl;
        public Localized(string userGuideUrl) => _userGuideUrl = userGuideUrl;
        public override string GetString(string name) => name == "UserGuideUrl" ? _userGuideUrl : null;
    }

    [Fact]
    public void UserGuide_GearItemRaisesItsLaunchEventAndOpensTheLocalizedUrl()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var opened = Path.Combine(dir, "opened");
        var script = Path.Combine(dir, "guide.sh");
        File.WriteAllText(script, $"#!/bin/sh\ntouch '{opened}'\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var console = new FakeConsole();
        var gearMenu = new GearMenu();
        _ = new UserGuidesPlugin(console, gearMenu);
        LocalizationManager.Instance = new LocalizationManager { ResourceManager = new Localized(script) };
        try
        {
            Assert.Equal(BELVEDOR.Resources.Resources.UserGuide_GearMenuItem, gearMenu.Item.Header);
            gearMenu.Item.Command.Execute(null);

            Assert.Equal(new[] { "0D0C3378-0DE8-43A4-97A0-7DA3D7381519" }, console.RaisedEvents);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(opened), 5000));
        }
        finally
        {
            LocalizationManager.Instance = null;
        }
    }
}

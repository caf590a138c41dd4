using System.Globalization;
using ThickClient.Tests;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.UUE.CoreCommon.Toasts;
using Torritix.UUE.NotificationSystrayPlugin;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;
using Torritix.UUE.SystrayPopupPlugin;
using static Torritix.UUE.CoreCommon.Notification.NotificationEnums;

namespace Systray.Tests
{
    /// <summary>137's custom notification to toast conversion, with its own string table; 113's onlooker popup decisions.</summary>
    public class UueSystrayPluginTests
    {
        private static string Notification(string contract) => ToastSerializer.Serialize(new ActionCenterNotificationModel
        {
            Contract = contract,
            FriendlyName = "VoiceIsolationFirstVoipCall",
            Id = Guid.NewGuid(),
            VisualChildren = new List<object> { new ToastAdaptiveText { Text = "Toast_Audio_VoiceIsolation_FirstVoipCall_Description" } },
            NotificationData = new Dictionary<string, string> { ["button"] = "Toast_Audio_VoiceIsolation_EnrollNewDevice_ButtonText" },
        });

        [Fact]
        public void CustomNotificationUpdateBindsTheTextsOfItsStringTable()
        {
            var plugin = new NotificationSystrayPlugin(new FakeConsole());

            var result = plugin.UpdateCustomNotification(Guid.NewGuid(), Notification("IAudio"));

            Assert.Equal("Continue", result.BindValues["button"]);
        }

        [Theory]
        [InlineData("Texturize", true, false, OnScreenDisplayType.OdFrequent, OSDandScreenEffectVisibility.OSD, true)]
        [InlineData("SafeScreen", false, true, OnScreenDisplayType.OdNotification, OSDandScreenEffectVisibility.Both, false)]
        [InlineData("NoEffect", false, false, OnScreenDisplayType.Unknown, OSDandScreenEffectVisibility.Unknown, false)]
        public void OnlookerPopupFollowsTheScreenEffectAndPromptSettings(string effect, bool prompt, bool notification, OnScreenDisplayType type, OSDandScreenEffectVisibility visibility, bool enableEffect)
        {
            var settings = new OnLookerSettings { ScreenEffect = effect, OdPrompt = prompt, OdNotification = notification };

            var model = new SystrayPopupPlugin(new FakeConsole()).UPDOSDandScreenEffectVisibility(settings, OnlookerEventType.OnlookerDetectedSub);

            Assert.Equal((type, visibility, enableEffect), (model.OnScreenDisplayType, model.OSDandScreenEffectVisibility, model.EnableScreenEffect));
            Assert.Equal(1, settings.ReInitialized);
        }

        /// <summary>Onlooker settings whose command-router client has lost its connection.</summary>
        private sealed class OnLookerSettings : IOnLookerDetectionSettings
        {
            public int ReInitialized;
            public string ScreenEffect { get; set; }
            public bool OdPrompt { get; set; }
            public bool OdNotification { get; set; }
            public bool OdNotificationFrequent { get; set; }
            public bool OnlookerDetect { get; set; }
            public int OdSnooze { get; set; }
            public bool CanShowOnLookerDetection => true;
            public bool IsOdSnoozeEnabled => false;
            public bool IsODEnabled => true;
            public bool? ScreenEffectLocked => false;
            public bool? OnlookerDetectLocked => false;
            public bool? OdSnoozeTimerLocked => false;
            public bool SupportSafeScreen => true;
            public bool StartOdSnooze() => true;
            public void StopOdSnooze() { }
            public bool IsCommandRouterClientConnected(ref string errorMessage) => false;
            public void ReInitialize() => ReInitialized++;
        }
    }
}

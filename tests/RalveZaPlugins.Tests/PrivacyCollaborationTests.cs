using System.Threading;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Xunit;

namespace RalveZaPlugins.Tests
{
    [Collection("Agent")]
    public class PrivacyCollaborationTests
    {
        private readonly AgentFixture _Fixture;

        public PrivacyCollaborationTests(AgentFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void PrivacyWithoutBiosSupportReportsTheDeviceMissingAndMutesItsToastsWhenItsNotificationsAreTurnedOff()
        {
            IPrivacy privacy = _Fixture.Get<IPrivacy>();
            Assert.Empty(privacy.GetCapabilities());
            Assert.Equal(DependencyFailCode.DeviceMissing, privacy.GetPluginState().FailCode);

            ISettings settings = _Fixture.Get<ISettings>();
            Assert.True((bool)settings.GetValue("IPrivacy.CameraPrivacyNotifications"));
            Assert.IsType<SuccessChangeResult>(settings.SetValue("IPrivacy.CameraPrivacyNotifications", false));

            var disabled = _Fixture.Get<IToast>().GetAllDisabledFriendlyNameByContractName(nameof(IPrivacy));
            Assert.Contains("Privacy_CameraLocked", disabled);
            Assert.Contains("Privacy_CameraUnlocked", disabled);
        }

        [Fact]
        public void CollaborationMirrorsTheLockOfStateOntoTouchpad()
        {
            ISettings settings = _Fixture.Get<ISettings>();
            Assert.NotNull(settings.GetItem("ICollaboration.Touchpad"));

            settings.SetMetadata("ICollaboration.State", new SettingsBaseItemMetadata(isLocked: true));

            Assert.True(settings.GetItem("ICollaboration.Touchpad").Metadata.IsLocked);
        }
    }
}

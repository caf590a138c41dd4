using System;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Xunit;

namespace RalveZaPlugins.Tests
{
    [Collection("Agent")]
    public class ToastTests
    {
        private readonly IToast _Toast;

        public ToastTests(AgentFixture fixture)
        {
            _Toast = fixture.Get<IToast>();
        }

        [Fact]
        public void ToastsAreQueuedListedMutedByFriendlyNameAndRemoved()
        {
            _Toast.Add(new ActionCenterNotificationModel { FriendlyName = "ToastA", Contract = "ITest" });
            Assert.Contains(_Toast.GetList(), toast => toast.FriendlyName == "ToastA");

            Assert.True(_Toast.DisableByFriendlyName("ToastA", "ITest"));
            Assert.DoesNotContain(_Toast.GetList(), toast => toast.FriendlyName == "ToastA");
            Assert.Contains("ToastA", _Toast.GetAllDisabledFriendlyNameByContractName("ITest"));
            Assert.Equal(ToastAddRemoveResult.Failed, _Toast.Add(new ActionCenterNotificationModel { FriendlyName = "ToastA", Contract = "ITest" }));
            Assert.DoesNotContain(_Toast.GetList(), toast => toast.FriendlyName == "ToastA");

            Assert.True(_Toast.EnableByFriendlyName("ToastA"));
            _Toast.Add(new ActionCenterNotificationModel { FriendlyName = "ToastA", Contract = "ITest" });
            Assert.Contains(_Toast.GetList(), toast => toast.FriendlyName == "ToastA");

            Assert.True(_Toast.RemoveByContractName("ITest"));
            Assert.DoesNotContain(_Toast.GetList(), toast => toast.Contract == "ITest");
        }

        [Fact]
        public void DoNotShowAgainOnAToastDisablesItsFriendlyName()
        {
            var input = new ActionInfoUserInput { { nameof(GenericToastInputKey.Suppressions), nameof(GenericToastDropdownItemKey.Disable) } };

            Assert.True(_Toast.ActionTriggered(new ActionInfo(Guid.NewGuid(), "ToastB", "ITest", nameof(GenericToastAction.Close), input)));

            Assert.Contains("ToastB", _Toast.GetAllDisabledFriendlyName());
        }

        [Fact]
        public void ToastWithoutContractIsRefused()
        {
            Assert.Equal(ToastAddRemoveResult.Failed, _Toast.Add(new ActionCenterNotificationModel { FriendlyName = "ToastC" }));
            Assert.DoesNotContain(_Toast.GetList(), toast => toast.FriendlyName == "ToastC");
        }
    }
}

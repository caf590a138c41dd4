/*
 * Implements ISample by forwarding every member to the command router under its own name, with its
 * parameters packed in declaration order. Most members expect a bool back. The rest return a
 * settings list, an int, a plugin state or nothing.
 */
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Sample;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class SampleProxy : Proxy<ISample>, ISample
    {
        public SampleProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public void Initialize()
        {
            // Sends an empty argument array and discards the router's result.
            Execute(nameof(Initialize));
        }

        public bool SampleMethod(bool sampleFlag)
        {
            // A single boxed bool is sent, and a boxed bool must come back.
            return Execute<bool>(nameof(SampleMethod), sampleFlag);
        }

        public bool HelloToast(string friendlyName)
        {
            // friendlyName is not checked, so a null string becomes a null element of the argument
            // array.
            return Execute<bool>(nameof(HelloToast), friendlyName);
        }

        public bool RemoveToastFromActionCenterByFriendlyName(string friendlyName)
        {
            return Execute<bool>(nameof(RemoveToastFromActionCenterByFriendlyName), friendlyName);
        }

        public bool SendRebootToast()
        {
            // Parameterless, like the other toast members without arguments: args is empty and
            // only the command name differs.
            return Execute<bool>(nameof(SendRebootToast));
        }

        public bool SendAppPerformanceRebootToast()
        {
            return Execute<bool>(nameof(SendAppPerformanceRebootToast));
        }

        public bool SendSuppressionToast(string friendlyName)
        {
            return Execute<bool>(nameof(SendSuppressionToast), friendlyName);
        }

        public bool SendSystemSnoozeAndDismissToast(string friendlyName)
        {
            return Execute<bool>(nameof(SendSystemSnoozeAndDismissToast), friendlyName);
        }

        public bool SendCustomSnoozeAndDismissToast(string friendlyName)
        {
            return Execute<bool>(nameof(SendCustomSnoozeAndDismissToast), friendlyName);
        }

        public bool SendToastWithHeaderAndSuppressPopup(string friendlyName, string toastHeader, bool suppressPopup)
        {
            // Sent as [friendlyName, toastHeader, suppressPopup], with the flag boxed.
            return Execute<bool>(nameof(SendToastWithHeaderAndSuppressPopup), friendlyName, toastHeader, suppressPopup);
        }

        public bool SendScenarioAndDurationToast(string friendlyName, string scenarioOption, string displayDuration)
        {
            // All three strings travel in parameter order; displayDuration is passed as a string,
            // not a number.
            return Execute<bool>(nameof(SendScenarioAndDurationToast), friendlyName, scenarioOption, displayDuration);
        }

        public bool SendToastWithLogoAndHeroImage(string friendlyName, string header, string heroImage, string logoImage, string logoHintCrop)
        {
            // Five string elements, friendlyName first and logoHintCrop last. Swapping two string
            // parameters would still compile but put values in the wrong slots.
            return Execute<bool>(nameof(SendToastWithLogoAndHeroImage), friendlyName, header, heroImage, logoImage, logoHintCrop);
        }

        public bool SendToastWithProgressBar(string friendlyName, string toastTitle, string titleInProgressBar, string status, double value, string valueString, bool isUpdate)
        {
            // Seven elements: the four strings, then value as a boxed double, valueString, and
            // isUpdate as a boxed bool.
            return Execute<bool>(nameof(SendToastWithProgressBar), friendlyName, toastTitle, titleInProgressBar, status, value, valueString, isUpdate);
        }

        public bool SendToastWithComplexLayout(string friendlyName)
        {
            return Execute<bool>(nameof(SendToastWithComplexLayout), friendlyName);
        }

        public bool SendToastWithDifferentFontStyle1(string friendlyName)
        {
            // The numbered font-style members differ only in the command name sent; each passes
            // the same single friendlyName.
            return Execute<bool>(nameof(SendToastWithDifferentFontStyle1), friendlyName);
        }

        public bool SendToastWithDifferentFontStyle2(string friendlyName)
        {
            return Execute<bool>(nameof(SendToastWithDifferentFontStyle2), friendlyName);
        }

        public bool SendToastWithDifferentFontStyle3(string friendlyName)
        {
            return Execute<bool>(nameof(SendToastWithDifferentFontStyle3), friendlyName);
        }

        public bool SendToastWithDifferentPriority(string friendlyName, string toastPriority)
        {
            // toastPriority is forwarded as a raw string, with no parsing or validation here.
            return Execute<bool>(nameof(SendToastWithDifferentPriority), friendlyName, toastPriority);
        }

        public bool SendProximityExternalMonitorSettingToast()
        {
            return Execute<bool>(nameof(SendProximityExternalMonitorSettingToast));
        }

        public bool SendAnalysisWorkloadCompleteToast()
        {
            return Execute<bool>(nameof(SendAnalysisWorkloadCompleteToast));
        }

        public bool SendSystemAnalysisCompleteToast()
        {
            return Execute<bool>(nameof(SendSystemAnalysisCompleteToast));
        }

        public bool SendDiscoverabilityToast()
        {
            return Execute<bool>(nameof(SendDiscoverabilityToast));
        }

        public bool SendWalkAwayLockEnablementAwarenessToast()
        {
            return Execute<bool>(nameof(SendWalkAwayLockEnablementAwarenessToast));
        }

        public bool SendToastWithoutLookingUpAppResourceDictionary()
        {
            return Execute<bool>(nameof(SendToastWithoutLookingUpAppResourceDictionary));
        }

        public bool SendBetterNetworkSsidToast(string ssid)
        {
            // ssid is the only argument and is forwarded unchanged, null included.
            return Execute<bool>(nameof(SendBetterNetworkSsidToast), ssid);
        }

        public bool SendWoaEventToast()
        {
            return Execute<bool>(nameof(SendWoaEventToast));
        }

        public bool SendBatteryExtenderChangeToast()
        {
            return Execute<bool>(nameof(SendBatteryExtenderChangeToast));
        }

        public bool SendDynamicChargeModeChangeToast()
        {
            return Execute<bool>(nameof(SendDynamicChargeModeChangeToast));
        }

        public bool SendPrivacyDiscoverabilityToast(bool isCameraOrMicrophonePrivacySupported)
        {
            // The capability flag is sent as the sole, boxed argument.
            return Execute<bool>(nameof(SendPrivacyDiscoverabilityToast), isCameraOrMicrophonePrivacySupported);
        }

        public bool SendUpdateAvailableToast()
        {
            return Execute<bool>(nameof(SendUpdateAvailableToast));
        }

        public bool SendUpdateInProgressToast()
        {
            return Execute<bool>(nameof(SendUpdateInProgressToast));
        }

        public bool SendUpdateCompletedToast()
        {
            return Execute<bool>(nameof(SendUpdateCompletedToast));
        }

        public bool SendUpdateFailureToast()
        {
            return Execute<bool>(nameof(SendUpdateFailureToast));
        }

        public bool SendAudioBackgroundNoiseRemovalEnabledNotification()
        {
            return Execute<bool>(nameof(SendAudioBackgroundNoiseRemovalEnabledNotification));
        }

        public IReadOnlyList<SettingsItem> GetCompleteItemList()
        {
            // The cast only checks that the result implements IReadOnlyList<SettingsItem>, so a
            // List<SettingsItem> from the router qualifies.
            return Execute<IReadOnlyList<SettingsItem>>(nameof(GetCompleteItemList));
        }

        public bool AddSamplePerformanceFeed()
        {
            return Execute<bool>(nameof(AddSamplePerformanceFeed));
        }

        public bool AddAudioMissingDriverPerformanceFeed()
        {
            return Execute<bool>(nameof(AddAudioMissingDriverPerformanceFeed));
        }

        public int SecuredMethod(string argument)
        {
            // The result must be a boxed int exactly; a boxed long fails the unboxing cast even
            // when its value fits.
            return Execute<int>(nameof(SecuredMethod), argument);
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            // Void call; any router result is dropped.
            Execute(nameof(OnUserAction), actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>(nameof(GetPluginState));
        }
    }
}

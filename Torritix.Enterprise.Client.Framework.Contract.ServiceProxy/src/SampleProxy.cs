/*
 * Wraps an ISample implementation so that every interface call passes through the base Proxy's
 * BeforeMethod and AfterMethod hooks before and after it reaches the callee. The first time a
 * wrapper finds its static field null, it looks up the MethodInfo of the matching ISample member
 * by name and parameter types and stores it in that field. The wrapper then hands this MethodInfo
 * to BeforeMethod. The value BeforeMethod returns is kept in a local and given to AfterMethod in a
 * finally block, so the after hook runs whether the callee returns or throws. Callee results and
 * exceptions go back to the caller as they are, unless AfterMethod itself throws.
 */
namespace  Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    
    /// <summary>
    /// Implements ISample by forwarding to the callee the base class holds. The only state this
    /// class adds is the static MethodInfo cache below.
    /// </summary>
    internal sealed class SampleProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Sample.ISample>, Torritix.Enterprise.Client.Framework.Contract.Sample.ISample
    {
        /// <summary>
        /// Each static field caches the MethodInfo of one ISample member. Because the fields are
        /// static, the first call from any SampleProxy instance fills a field for all instances. A
        /// null value means that member has not been looked up yet.
        /// </summary>
        private static MethodInfo _Initialize43918894;
        private static MethodInfo _SampleMethod39193159;
        private static MethodInfo _HelloToast21869221;
        private static MethodInfo _RemoveToastFromActionCenterByFriendlyName62718333;
        private static MethodInfo _SendRebootToast27247817;
        private static MethodInfo _SendAppPerformanceRebootToast10483979;
        private static MethodInfo _SendSuppressionToast35786256;
        private static MethodInfo _SendSystemSnoozeAndDismissToast24993195;
        private static MethodInfo _SendCustomSnoozeAndDismissToast30377077;
        private static MethodInfo _SendToastWithHeaderAndSuppressPopup36293778;
        private static MethodInfo _SendScenarioAndDurationToast3431022;
        private static MethodInfo _SendToastWithLogoAndHeroImage32197499;
        private static MethodInfo _SendToastWithProgressBar49182451;
        private static MethodInfo _SendToastWithComplexLayout1900699;
        private static MethodInfo _SendToastWithDifferentFontStyle150490749;
        private static MethodInfo _SendToastWithDifferentFontStyle251604141;
        private static MethodInfo _SendToastWithDifferentFontStyle316578052;
        private static MethodInfo _SendToastWithDifferentPriority58267878;
        private static MethodInfo _SendProximityExternalMonitorSettingToast56157439;
        private static MethodInfo _SendAnalysisWorkloadCompleteToast47964928;
        private static MethodInfo _SendSystemAnalysisCompleteToast52536166;
        private static MethodInfo _SendDiscoverabilityToast10658099;
        private static MethodInfo _SendWalkAwayLockEnablementAwarenessToast55191218;
        private static MethodInfo _SendToastWithoutLookingUpAppResourceDictionary19096630;
        private static MethodInfo _SendBetterNetworkSsidToast61892827;
        private static MethodInfo _SendWoaEventToast51522882;
        private static MethodInfo _SendBatteryExtenderChangeToast21323864;
        private static MethodInfo _SendDynamicChargeModeChangeToast9742;
        private static MethodInfo _SendPrivacyDiscoverabilityToast22116385;
        private static MethodInfo _SendUpdateAvailableToast19093715;
        private static MethodInfo _SendUpdateInProgressToast38635439;
        private static MethodInfo _SendUpdateCompletedToast35579976;
        private static MethodInfo _SendUpdateFailureToast21515002;
        private static MethodInfo _SendAudioBackgroundNoiseRemovalEnabledNotification247718;
        private static MethodInfo _GetCompleteItemList55597689;
        private static MethodInfo _AddSamplePerformanceFeed54653604;
        private static MethodInfo _AddAudioMissingDriverPerformanceFeed47883044;
        private static MethodInfo _SecuredMethod63055227;
        private static MethodInfo _OnUserAction27090548;
        /// <summary>
        /// This is the last cached MethodInfo. GetPluginState reads it on the ISample type even
        /// though it dispatches the call through IContract.
        /// </summary>
        private static MethodInfo _GetPluginState48239842;

        /// <summary>
        /// Hands the caller's contract type, the callee and the activation callback unchanged to
        /// Proxy&lt;ISample&gt;. The constructor adds no work of its own, so the cache fields stay
        /// empty until a wrapper method runs.
        /// </summary>
        public SampleProxy(System.Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Sample.ISample calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }

        /// <summary>
        /// The void wrappers have no result to return, so their try block only forwards the call.
        /// The finally block still pairs AfterMethod with the BeforeMethod that ran just before the
        /// try.
        /// </summary>
        public void Initialize()
        {
            // A null field marks a member that has not been looked up. If two threads make the
            // first call at the same time, both can see null and both run GetMethodInfo, and the
            // later assignment replaces the earlier one.
            if (_Initialize43918894 == null)
            {
                // A parameterless member is looked up by its name and the interface type alone,
                // with no parameter types.
                _Initialize43918894 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "Initialize");
            }
            // BeforeMethod runs outside the try. If it throws, AfterMethod is not called and the
            // callee is never reached.
            var task = BeforeMethod(_Initialize43918894);
            
            try
            {
                (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .Initialize();
            }
            finally
            {
                // Runs after the callee returns or throws and receives the value that BeforeMethod
                // produced for this same call.
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Trace for SampleMethod(true): the first call fills the field, then BeforeMethod runs.
        /// Next the callee's bool is evaluated, say false. AfterMethod then runs in the finally
        /// block, and only after that does the caller receive false.
        /// </summary>
        public bool SampleMethod(bool sampleFlag)
        {
            if (_SampleMethod39193159 == null)
            {
                // typeof(bool) lists the parameter types so the lookup targets this signature. It
                // has to be kept in step with the interface whenever the parameter list changes.
                _SampleMethod39193159 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SampleMethod", typeof(bool));
            }
            // Every later call skips the lookup and passes the cached MethodInfo straight to
            // BeforeMethod.
            var task = BeforeMethod(_SampleMethod39193159);
            
            try
            {
                // The return value is computed inside the try, so the callee has finished before
                // the finally block calls AfterMethod. If CalleeContract is not an ISample, `as`
                // yields null and this line throws NullReferenceException; AfterMethod still runs.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SampleMethod(sampleFlag);
            }
            finally
            {
                // A return inside try does not skip this finally block, so the after hook runs on
                // the success path as well as on exceptions.
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Forwards friendlyName without checking it, so a null or empty string reaches the callee
        /// exactly as given.
        /// </summary>
        public bool HelloToast(string friendlyName)
        {
            if (_HelloToast21869221 == null)
            {
                // The lookup key is the name plus a single string parameter type.
                _HelloToast21869221 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "HelloToast", typeof(string));
            }
            var task = BeforeMethod(_HelloToast21869221);
            
            try
            {
                // The callee's bool result is passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .HelloToast(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Same wrapping as HelloToast, with its own cached field, so the two lookups never share a
        /// MethodInfo.
        /// </summary>
        public bool RemoveToastFromActionCenterByFriendlyName(string friendlyName)
        {
            if (_RemoveToastFromActionCenterByFriendlyName62718333 == null)
            {
                // The single string parameter type must match the one argument the interface
                // declares.
                _RemoveToastFromActionCenterByFriendlyName62718333 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "RemoveToastFromActionCenterByFriendlyName", typeof(string));
            }
            var task = BeforeMethod(_RemoveToastFromActionCenterByFriendlyName62718333);
            
            try
            {
                // The proxy does no cleanup of its own. Any side effect of the removal belongs to
                // the callee.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .RemoveToastFromActionCenterByFriendlyName(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// A parameterless bool member: it is looked up by name only and forwarded with no
        /// arguments.
        /// </summary>
        public bool SendRebootToast()
        {
            if (_SendRebootToast27247817 == null)
            {
                _SendRebootToast27247817 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendRebootToast");
            }
            // The hooks receive the cached MethodInfo, not the method name, so they see which
            // member is being called.
            var task = BeforeMethod(_SendRebootToast27247817);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendRebootToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// A second parameterless member, with its own field and its own lookup.
        /// </summary>
        public bool SendAppPerformanceRebootToast()
        {
            if (_SendAppPerformanceRebootToast10483979 == null)
            {
                _SendAppPerformanceRebootToast10483979 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendAppPerformanceRebootToast");
            }
            // If the lookup failed to find the member, whatever GetMethodInfo returned is what
            // BeforeMethod receives here.
            var task = BeforeMethod(_SendAppPerformanceRebootToast10483979);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendAppPerformanceRebootToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Takes one string argument and forwards it; the lookup key is the name plus
        /// typeof(string).
        /// </summary>
        public bool SendSuppressionToast(string friendlyName)
        {
            if (_SendSuppressionToast35786256 == null)
            {
                _SendSuppressionToast35786256 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendSuppressionToast", typeof(string));
            }
            var task = BeforeMethod(_SendSuppressionToast35786256);
            
            try
            {
                // friendlyName goes to the callee unchanged.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendSuppressionToast(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Same one-string pattern. The field caches only this member's MethodInfo.
        /// </summary>
        public bool SendSystemSnoozeAndDismissToast(string friendlyName)
        {
            if (_SendSystemSnoozeAndDismissToast24993195 == null)
            {
                _SendSystemSnoozeAndDismissToast24993195 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendSystemSnoozeAndDismissToast", typeof(string));
            }
            var task = BeforeMethod(_SendSystemSnoozeAndDismissToast24993195);
            
            try
            {
                // The callee's bool is returned without change after AfterMethod has run.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendSystemSnoozeAndDismissToast(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Same shape as the system variant just above, but it has a separate member name, so it
        /// also has a separate lookup and field.
        /// </summary>
        public bool SendCustomSnoozeAndDismissToast(string friendlyName)
        {
            if (_SendCustomSnoozeAndDismissToast30377077 == null)
            {
                _SendCustomSnoozeAndDismissToast30377077 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendCustomSnoozeAndDismissToast", typeof(string));
            }
            var task = BeforeMethod(_SendCustomSnoozeAndDismissToast30377077);
            
            try
            {
                // The argument and the result pass through unchanged.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendCustomSnoozeAndDismissToast(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Three parameters. The typeof list string, string, bool must follow the declared order,
        /// because the lookup matches by position.
        /// </summary>
        public bool SendToastWithHeaderAndSuppressPopup(string friendlyName, string toastHeader, bool suppressPopup)
        {
            if (_SendToastWithHeaderAndSuppressPopup36293778 == null)
            {
                // If the interface reordered these parameters, this type list would no longer
                // match.
                _SendToastWithHeaderAndSuppressPopup36293778 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithHeaderAndSuppressPopup", typeof(string), typeof(string), typeof(bool));
            }
            var task = BeforeMethod(_SendToastWithHeaderAndSuppressPopup36293778);
            
            try
            {
                // Arguments are forwarded in the order they were received.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithHeaderAndSuppressPopup(friendlyName, toastHeader, suppressPopup);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Three string parameters. Since the types alone cannot tell them apart, only their order
        /// at the call site keeps scenarioOption and displayDuration in the right slots.
        /// </summary>
        public bool SendScenarioAndDurationToast(string friendlyName, string scenarioOption, string displayDuration)
        {
            if (_SendScenarioAndDurationToast3431022 == null)
            {
                // The lookup uses three typeof(string) entries, one per parameter.
                _SendScenarioAndDurationToast3431022 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendScenarioAndDurationToast", typeof(string), typeof(string), typeof(string));
            }
            var task = BeforeMethod(_SendScenarioAndDurationToast3431022);
            
            try
            {
                // The proxy does not read or validate the option strings; the callee interprets
                // them.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendScenarioAndDurationToast(friendlyName, scenarioOption, displayDuration);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Five string parameters, all forwarded as they are. Image and crop values are not checked
        /// here.
        /// </summary>
        public bool SendToastWithLogoAndHeroImage(string friendlyName, string header, string heroImage, string logoImage, string logoHintCrop)
        {
            if (_SendToastWithLogoAndHeroImage32197499 == null)
            {
                // The type list has five string entries to match the five-parameter signature.
                _SendToastWithLogoAndHeroImage32197499 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithLogoAndHeroImage", typeof(string), typeof(string), typeof(string), typeof(string), typeof(string));
            }
            var task = BeforeMethod(_SendToastWithLogoAndHeroImage32197499);
            
            try
            {
                // The parameter order friendlyName, header, heroImage, logoImage, logoHintCrop
                // must match the callee's signature order.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithLogoAndHeroImage(friendlyName, header, heroImage, logoImage, logoHintCrop);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Seven parameters, including a double and a bool. The type list order string, string,
        /// string, string, double, string, bool has to match the declaration.
        /// </summary>
        public bool SendToastWithProgressBar(string friendlyName, string toastTitle, string titleInProgressBar, string status, double value, string valueString, bool isUpdate)
        {
            if (_SendToastWithProgressBar49182451 == null)
            {
                // typeof(double) sits in the fifth position, matching the value parameter.
                _SendToastWithProgressBar49182451 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithProgressBar", typeof(string), typeof(string), typeof(string), typeof(string), typeof(double), typeof(string), typeof(bool));
            }
            var task = BeforeMethod(_SendToastWithProgressBar49182451);
            
            try
            {
                // value and valueString travel separately. The proxy does not keep them
                // consistent, so a call such as value 0.5 with valueString "50%" reaches the
                // callee exactly as passed.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithProgressBar(friendlyName, toastTitle, titleInProgressBar, status, value, valueString, isUpdate);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// One string parameter. It is cached in its own field and looked up on its first use.
        /// </summary>
        public bool SendToastWithComplexLayout(string friendlyName)
        {
            if (_SendToastWithComplexLayout1900699 == null)
            {
                _SendToastWithComplexLayout1900699 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithComplexLayout", typeof(string));
            }
            var task = BeforeMethod(_SendToastWithComplexLayout1900699);
            
            try
            {
                // friendlyName is forwarded and the bool result is returned.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithComplexLayout(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// This member and the next two differ only by a trailing digit in the name. Each has its
        /// own field and its own lookup, so calling one never fills another's cache.
        /// </summary>
        public bool SendToastWithDifferentFontStyle1(string friendlyName)
        {
            if (_SendToastWithDifferentFontStyle150490749 == null)
            {
                // The exact name string selects this member. A wrong digit would look up a
                // different member.
                _SendToastWithDifferentFontStyle150490749 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithDifferentFontStyle1", typeof(string));
            }
            var task = BeforeMethod(_SendToastWithDifferentFontStyle150490749);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithDifferentFontStyle1(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Second of the three font-style members, with the same single-string signature.
        /// </summary>
        public bool SendToastWithDifferentFontStyle2(string friendlyName)
        {
            if (_SendToastWithDifferentFontStyle251604141 == null)
            {
                // The name string ends in 2 to pick this member.
                _SendToastWithDifferentFontStyle251604141 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithDifferentFontStyle2", typeof(string));
            }
            var task = BeforeMethod(_SendToastWithDifferentFontStyle251604141);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithDifferentFontStyle2(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Third font-style member.
        /// </summary>
        public bool SendToastWithDifferentFontStyle3(string friendlyName)
        {
            if (_SendToastWithDifferentFontStyle316578052 == null)
            {
                // The name string ends in 3 to pick this member.
                _SendToastWithDifferentFontStyle316578052 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithDifferentFontStyle3", typeof(string));
            }
            var task = BeforeMethod(_SendToastWithDifferentFontStyle316578052);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithDifferentFontStyle3(friendlyName);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Two string parameters, friendlyName and toastPriority, forwarded in order.
        /// </summary>
        public bool SendToastWithDifferentPriority(string friendlyName, string toastPriority)
        {
            if (_SendToastWithDifferentPriority58267878 == null)
            {
                // The type list has two string entries.
                _SendToastWithDifferentPriority58267878 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithDifferentPriority", typeof(string), typeof(string));
            }
            var task = BeforeMethod(_SendToastWithDifferentPriority58267878);
            
            try
            {
                // The priority string is passed through without interpretation.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithDifferentPriority(friendlyName, toastPriority);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member, forwarded with no arguments.
        /// </summary>
        public bool SendProximityExternalMonitorSettingToast()
        {
            if (_SendProximityExternalMonitorSettingToast56157439 == null)
            {
                _SendProximityExternalMonitorSettingToast56157439 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendProximityExternalMonitorSettingToast");
            }
            var task = BeforeMethod(_SendProximityExternalMonitorSettingToast56157439);
            
            try
            {
                // The callee's result is returned after AfterMethod runs.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendProximityExternalMonitorSettingToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless. It has its own field and its own first-call lookup.
        /// </summary>
        public bool SendAnalysisWorkloadCompleteToast()
        {
            if (_SendAnalysisWorkloadCompleteToast47964928 == null)
            {
                _SendAnalysisWorkloadCompleteToast47964928 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendAnalysisWorkloadCompleteToast");
            }
            var task = BeforeMethod(_SendAnalysisWorkloadCompleteToast47964928);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendAnalysisWorkloadCompleteToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendSystemAnalysisCompleteToast()
        {
            if (_SendSystemAnalysisCompleteToast52536166 == null)
            {
                _SendSystemAnalysisCompleteToast52536166 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendSystemAnalysisCompleteToast");
            }
            var task = BeforeMethod(_SendSystemAnalysisCompleteToast52536166);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendSystemAnalysisCompleteToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendDiscoverabilityToast()
        {
            if (_SendDiscoverabilityToast10658099 == null)
            {
                _SendDiscoverabilityToast10658099 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendDiscoverabilityToast");
            }
            var task = BeforeMethod(_SendDiscoverabilityToast10658099);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendDiscoverabilityToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendWalkAwayLockEnablementAwarenessToast()
        {
            if (_SendWalkAwayLockEnablementAwarenessToast55191218 == null)
            {
                _SendWalkAwayLockEnablementAwarenessToast55191218 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendWalkAwayLockEnablementAwarenessToast");
            }
            var task = BeforeMethod(_SendWalkAwayLockEnablementAwarenessToast55191218);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendWalkAwayLockEnablementAwarenessToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member. The wrapper itself never touches any resource dictionary.
        /// </summary>
        public bool SendToastWithoutLookingUpAppResourceDictionary()
        {
            if (_SendToastWithoutLookingUpAppResourceDictionary19096630 == null)
            {
                _SendToastWithoutLookingUpAppResourceDictionary19096630 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendToastWithoutLookingUpAppResourceDictionary");
            }
            var task = BeforeMethod(_SendToastWithoutLookingUpAppResourceDictionary19096630);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendToastWithoutLookingUpAppResourceDictionary();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// One string parameter, ssid, forwarded unchanged. A null value is not caught here.
        /// </summary>
        public bool SendBetterNetworkSsidToast(string ssid)
        {
            if (_SendBetterNetworkSsidToast61892827 == null)
            {
                // The lookup key is the name plus typeof(string).
                _SendBetterNetworkSsidToast61892827 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendBetterNetworkSsidToast", typeof(string));
            }
            var task = BeforeMethod(_SendBetterNetworkSsidToast61892827);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendBetterNetworkSsidToast(ssid);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendWoaEventToast()
        {
            if (_SendWoaEventToast51522882 == null)
            {
                _SendWoaEventToast51522882 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendWoaEventToast");
            }
            var task = BeforeMethod(_SendWoaEventToast51522882);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendWoaEventToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendBatteryExtenderChangeToast()
        {
            if (_SendBatteryExtenderChangeToast21323864 == null)
            {
                _SendBatteryExtenderChangeToast21323864 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendBatteryExtenderChangeToast");
            }
            var task = BeforeMethod(_SendBatteryExtenderChangeToast21323864);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendBatteryExtenderChangeToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendDynamicChargeModeChangeToast()
        {
            if (_SendDynamicChargeModeChangeToast9742 == null)
            {
                _SendDynamicChargeModeChangeToast9742 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendDynamicChargeModeChangeToast");
            }
            var task = BeforeMethod(_SendDynamicChargeModeChangeToast9742);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendDynamicChargeModeChangeToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// One bool parameter. It is forwarded as given, so true and false both reach the callee.
        /// </summary>
        public bool SendPrivacyDiscoverabilityToast(bool isCameraOrMicrophonePrivacySupported)
        {
            if (_SendPrivacyDiscoverabilityToast22116385 == null)
            {
                // typeof(bool) matches the single flag parameter.
                _SendPrivacyDiscoverabilityToast22116385 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendPrivacyDiscoverabilityToast", typeof(bool));
            }
            var task = BeforeMethod(_SendPrivacyDiscoverabilityToast22116385);
            
            try
            {
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendPrivacyDiscoverabilityToast(isCameraOrMicrophonePrivacySupported);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendUpdateAvailableToast()
        {
            if (_SendUpdateAvailableToast19093715 == null)
            {
                _SendUpdateAvailableToast19093715 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendUpdateAvailableToast");
            }
            var task = BeforeMethod(_SendUpdateAvailableToast19093715);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendUpdateAvailableToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendUpdateInProgressToast()
        {
            if (_SendUpdateInProgressToast38635439 == null)
            {
                _SendUpdateInProgressToast38635439 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendUpdateInProgressToast");
            }
            var task = BeforeMethod(_SendUpdateInProgressToast38635439);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendUpdateInProgressToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendUpdateCompletedToast()
        {
            if (_SendUpdateCompletedToast35579976 == null)
            {
                _SendUpdateCompletedToast35579976 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendUpdateCompletedToast");
            }
            var task = BeforeMethod(_SendUpdateCompletedToast35579976);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendUpdateCompletedToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendUpdateFailureToast()
        {
            if (_SendUpdateFailureToast21515002 == null)
            {
                _SendUpdateFailureToast21515002 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendUpdateFailureToast");
            }
            var task = BeforeMethod(_SendUpdateFailureToast21515002);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendUpdateFailureToast();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool SendAudioBackgroundNoiseRemovalEnabledNotification()
        {
            if (_SendAudioBackgroundNoiseRemovalEnabledNotification247718 == null)
            {
                _SendAudioBackgroundNoiseRemovalEnabledNotification247718 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SendAudioBackgroundNoiseRemovalEnabledNotification");
            }
            var task = BeforeMethod(_SendAudioBackgroundNoiseRemovalEnabledNotification247718);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SendAudioBackgroundNoiseRemovalEnabledNotification();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Returns a list instead of a bool. The list reference the callee returns is passed back
        /// as is, with no copy made in this class, and a null result stays null.
        /// </summary>
        public IReadOnlyList<Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem> GetCompleteItemList()
        {
            if (_GetCompleteItemList55597689 == null)
            {
                _GetCompleteItemList55597689 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "GetCompleteItemList");
            }
            var task = BeforeMethod(_GetCompleteItemList55597689);
            
            try
            {
                // AfterMethod runs after the callee has produced the list but before the caller
                // receives it.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .GetCompleteItemList();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool AddSamplePerformanceFeed()
        {
            if (_AddSamplePerformanceFeed54653604 == null)
            {
                _AddSamplePerformanceFeed54653604 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "AddSamplePerformanceFeed");
            }
            var task = BeforeMethod(_AddSamplePerformanceFeed54653604);
            
            try
            {
                // Forwards the call with no arguments.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .AddSamplePerformanceFeed();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Parameterless bool member.
        /// </summary>
        public bool AddAudioMissingDriverPerformanceFeed()
        {
            if (_AddAudioMissingDriverPerformanceFeed47883044 == null)
            {
                _AddAudioMissingDriverPerformanceFeed47883044 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "AddAudioMissingDriverPerformanceFeed");
            }
            var task = BeforeMethod(_AddAudioMissingDriverPerformanceFeed47883044);
            
            try
            {
                // Result passed back as it is.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .AddAudioMissingDriverPerformanceFeed();
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Returns an int. Whatever number the callee gives back reaches the caller after
        /// AfterMethod. The hooks are the only added step; the wrapper does no checks of its own.
        /// </summary>
        public int SecuredMethod(string argument)
        {
            if (_SecuredMethod63055227 == null)
            {
                // The lookup key is the name plus typeof(string).
                _SecuredMethod63055227 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "SecuredMethod", typeof(string));
            }
            var task = BeforeMethod(_SecuredMethod63055227);
            
            try
            {
                // argument is forwarded unchanged.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.Sample.ISample)
                    .SecuredMethod(argument);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// The MethodInfo is looked up on ISample, but the call below goes through IContract.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                // The parameter type for the lookup is the ActionInfo type.
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "OnUserAction", typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo));
            }
            var task = BeforeMethod(_OnUserAction27090548);
            
            try
            {
                (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.IContract)
                    .OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(task);
            }
        }

        /// <summary>
        /// Returns a PluginStateInfo. It follows the same IContract cast as OnUserAction, with the
        /// MethodInfo still taken from ISample.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                // A parameterless lookup by name on the ISample type.
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Sample.ISample), "GetPluginState");
            }
            var task = BeforeMethod(_GetPluginState48239842);
            
            try
            {
                // The callee's result is returned as is after AfterMethod runs.
                return (CalleeContract as Torritix.Enterprise.Client.Framework.Contract.IContract)
                    .GetPluginState();
            }
            finally
            {
                // This is the final AfterMethod pairing in the class. Every wrapper ends with the
                // same finally block.
                AfterMethod(task);
            }
        }
    }
}

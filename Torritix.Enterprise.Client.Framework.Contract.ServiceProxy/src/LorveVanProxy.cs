/*
 * Wraps an ILorveVan callee, forwarding its flag getters and setters, timer start, action handling
 * and quiet-period check through the Proxy base hooks. Every method follows the same order. A
 * static MethodInfo cache is filled on the first call, BeforeMethod gets the cookie, the call is
 * forwarded unchanged, and AfterMethod runs in a finally. The get and set pairs for the onboarding
 * and first-launch flags are independent forwards, so whatever value a getter reports is decided
 * by the callee, not kept here. The proxy itself holds no state apart from the cached MethodInfo
 * objects.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Reflection;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.Common;
    using Torritix.Enterprise.Client.Framework.Contract.LorveVan;

    internal sealed class LorveVanProxy : Proxy<ILorveVan>, ILorveVan, IContract
    {
        /// <summary>
        /// Each static holds the MethodInfo for one forwarded method; all start null and are shared
        /// across every instance of this class.
        /// </summary>
        private static MethodInfo _SetGUIOnboardingComplete47202394;
        private static MethodInfo _GetGUIOnboardingComplete59128711;
        private static MethodInfo _SetGUIFirstLaunchedFlag39912479;
        private static MethodInfo _GetGUIFirstLaunchedFlag35948007;
        private static MethodInfo _StartSSBTimer14405097;
        private static MethodInfo _ActionTriggered56086841;
        private static MethodInfo _IsInQuietPeriod49321392;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        /// <summary>
        /// Arguments go straight to the Proxy base; no instance fields are added here.
        /// </summary>
        public LorveVanProxy(Type callerContractType, ILorveVan calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void SetGUIOnboardingComplete(bool value)

        {
            if (_SetGUIOnboardingComplete47202394 == null)

            {
                // typeof(bool) matches the single value parameter; the setter forwards the flag
                // without storing it in the proxy.
                _SetGUIOnboardingComplete47202394 = GetMethodInfo(typeof(ILorveVan), "SetGUIOnboardingComplete", new Type[] { typeof(bool) });
            }

            var cookie = BeforeMethod(_SetGUIOnboardingComplete47202394);
            try

            {
                // Exceptions from the callee propagate after AfterMethod has run in the finally
                // block.
                CalleeContract.SetGUIOnboardingComplete(value);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool GetGUIOnboardingComplete()

        {
            if (_GetGUIOnboardingComplete59128711 == null)

            {
                _GetGUIOnboardingComplete59128711 = GetMethodInfo(typeof(ILorveVan), "GetGUIOnboardingComplete", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetGUIOnboardingComplete59128711);
            try

            {
                // Reads the flag from the callee on every call, since the proxy keeps no copy of
                // it.
                return CalleeContract.GetGUIOnboardingComplete();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public void SetGUIFirstLaunchedFlag(bool value)

        {
            if (_SetGUIFirstLaunchedFlag39912479 == null)

            {
                // Independent of the onboarding flag: it has its own cache field and lookup.
                _SetGUIFirstLaunchedFlag39912479 = GetMethodInfo(typeof(ILorveVan), "SetGUIFirstLaunchedFlag", new Type[] { typeof(bool) });
            }

            var cookie = BeforeMethod(_SetGUIFirstLaunchedFlag39912479);
            try

            {
                CalleeContract.SetGUIFirstLaunchedFlag(value);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool GetGUIFirstLaunchedFlag()

        {
            if (_GetGUIFirstLaunchedFlag35948007 == null)

            {
                _GetGUIFirstLaunchedFlag35948007 = GetMethodInfo(typeof(ILorveVan), "GetGUIFirstLaunchedFlag", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetGUIFirstLaunchedFlag35948007);
            try

            {
                // As with the onboarding getter, the value comes from the callee each time.
                return CalleeContract.GetGUIFirstLaunchedFlag();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public void StartSSBTimer(string type, string id, int duration, bool overwrite)

        {
            if (_StartSSBTimer14405097 == null)

            {
                // The array lists string, string, int, bool to match type, id, duration and
                // overwrite in order; the two string entries mean a reordering in the interface
                // would still need this array updated to stay aligned.
                _StartSSBTimer14405097 = GetMethodInfo(typeof(ILorveVan), "StartSSBTimer", new Type[] { typeof(string), typeof(string), typeof(int), typeof(bool) });
            }

            var cookie = BeforeMethod(_StartSSBTimer14405097);
            try

            {
                // No range check is made on duration, so zero or negative values reach the callee
                // as given, and null strings are passed on too.
                CalleeContract.StartSSBTimer(type, id, duration, overwrite);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool ActionTriggered(ActionInfo actionInfo)

        {
            if (_ActionTriggered56086841 == null)

            {
                // Takes the same ActionInfo type as OnUserAction but is a separate ILorveVan
                // method with its own cache and lookup, and it returns a bool where OnUserAction
                // returns nothing.
                _ActionTriggered56086841 = GetMethodInfo(typeof(ILorveVan), "ActionTriggered", new Type[] { typeof(ActionInfo) });
            }

            var cookie = BeforeMethod(_ActionTriggered56086841);
            try

            {
                // The bool comes from the callee and is returned after AfterMethod runs.
                return CalleeContract.ActionTriggered(actionInfo);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool IsInQuietPeriod()

        {
            if (_IsInQuietPeriod49321392 == null)

            {
                _IsInQuietPeriod49321392 = GetMethodInfo(typeof(ILorveVan), "IsInQuietPeriod", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_IsInQuietPeriod49321392);
            try

            {
                // Parameterless and cached like the other getters; the answer is decided entirely
                // by the callee.
                return CalleeContract.IsInQuietPeriod();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public void OnUserAction(ActionInfo actionInfo)

        {
            if (_OnUserAction27090548 == null)

            {
                // The lookup is made on ILorveVan, so the hooks see the
                // method through that contract type.
                _OnUserAction27090548 = GetMethodInfo(typeof(ILorveVan), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            var cookie = BeforeMethod(_OnUserAction27090548);
            try

            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally

            {
                // Runs even when the IContract cast inside the try throws InvalidCastException.
                AfterMethod(cookie);
            }
        }

        public PluginStateInfo GetPluginState()

        {
            if (_GetPluginState48239842 == null)

            {
                _GetPluginState48239842 = GetMethodInfo(typeof(ILorveVan), "GetPluginState", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetPluginState48239842);
            try

            {
                // Uses the same IContract cast as OnUserAction; the PluginStateInfo is passed back
                // unchanged.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }
    }
}

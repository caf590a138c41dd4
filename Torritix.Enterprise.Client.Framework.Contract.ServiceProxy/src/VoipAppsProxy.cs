/*
 * Forwards each IVoipApps member to the callee contract through the Proxy<IVoipApps> base,
 * following the same sequence in every method. Each call resolves and caches the interface
 * MethodInfo on first use, obtains a token from BeforeMethod, invokes the callee, and releases the
 * token with AfterMethod in finally. Initialize and UnInitialize are forwarded like any other
 * call; the proxy neither enforces their order nor tracks whether initialization happened.
 * Results, including the read-only dictionaries, are returned exactly as the callee produced them.
 */
using System.Collections.Generic;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class VoipAppsProxy : Proxy<IVoipApps>, IVoipApps
    {
        /// <summary>
        /// Passes all three arguments straight to the Proxy&lt;IVoipApps&gt; constructor; nothing
        /// is stored in this class.
        /// </summary>
        public VoipAppsProxy(System.Type callerContractType, IVoipApps calleeContract, System.Action<System.Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public bool Initialize()
        {
            // Static cache shared by every VoipAppsProxy instance; only the first call performs
            // the lookup.
            if (null == _Initialize59807168) { _Initialize59807168 = GetMethodInfo(typeof(IVoipApps), "Initialize"); }
            object token = BeforeMethod(_Initialize59807168);
            try
            {
                // The callee's bool is returned unchanged. If the callee throws, AfterMethod still
                // runs and the exception reaches the caller as thrown.
                return CalleeContract.Initialize();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _Initialize59807168;
        
        public bool UnInitialize()
        {
            if (null == _UnInitialize12663462) { _UnInitialize12663462 = GetMethodInfo(typeof(IVoipApps), "UnInitialize"); }
            object token = BeforeMethod(_UnInitialize12663462);
            try
            {
                // Forwarded even if Initialize was never called; any check of that belongs to the
                // callee.
                return CalleeContract.UnInitialize();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _UnInitialize12663462;
        
        public System.Collections.Generic.IReadOnlyDictionary<VoipAppProvider, bool> SetButtonOn(ButtonID buttonId, bool buttonOn, bool onlyActiveApp, string TelemetryProvider)
        {
            // Parameter types are listed in declaration order (ButtonID, bool, bool, string).
            // Their order must follow the interface signature.
            if (null == _SetButtonOn21081516) { _SetButtonOn21081516 = GetMethodInfo(typeof(IVoipApps), "SetButtonOn", typeof(ButtonID), typeof(bool), typeof(bool), typeof(string)); }
            object token = BeforeMethod(_SetButtonOn21081516);
            try
            {
                // Arguments keep their positions; because buttonOn and onlyActiveApp are both
                // bool, reordering them here would still compile yet swap their meaning.
                return CalleeContract.SetButtonOn(buttonId, buttonOn, onlyActiveApp, TelemetryProvider);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _SetButtonOn21081516;
        
        public System.Collections.Generic.IReadOnlyDictionary<VoipAppProvider, bool> GetButtonOn(ButtonID buttonId, bool onlyActiveApp)
        {
            if (null == _GetButtonOn12319887) { _GetButtonOn12319887 = GetMethodInfo(typeof(IVoipApps), "GetButtonOn", typeof(ButtonID), typeof(bool)); }
            object token = BeforeMethod(_GetButtonOn12319887);
            try
            {
                // The dictionary comes back from the callee without copying or filtering.
                return CalleeContract.GetButtonOn(buttonId, onlyActiveApp);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetButtonOn12319887;
        
        public MeetingState GetMeetingState()
        {
            if (null == _GetMeetingState46341521) { _GetMeetingState46341521 = GetMethodInfo(typeof(IVoipApps), "GetMeetingState"); }
            object token = BeforeMethod(_GetMeetingState46341521);
            try
            {
                return CalleeContract.GetMeetingState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetMeetingState46341521;
        
        public System.Collections.Generic.IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState()
        {
            if (null == _GetButtonsState26387517) { _GetButtonsState26387517 = GetMethodInfo(typeof(IVoipApps), "GetButtonsState"); }
            object token = BeforeMethod(_GetButtonsState26387517);
            try
            {
                // The read-only dictionary reference is passed through as-is.
                return CalleeContract.GetButtonsState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetButtonsState26387517;
        
        public bool IsVoipAppsAvailable()
        {
            if (null == _IsVoipAppsAvailable8202278) { _IsVoipAppsAvailable8202278 = GetMethodInfo(typeof(IVoipApps), "IsVoipAppsAvailable"); }
            object token = BeforeMethod(_IsVoipAppsAvailable8202278);
            try
            {
                return CalleeContract.IsVoipAppsAvailable();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _IsVoipAppsAvailable8202278;
        
        public System.Collections.Generic.IReadOnlyDictionary<VoipAppProvider, VoipAppState> GetVoipAppState()
        {
            if (null == _GetVoipAppState36965800) { _GetVoipAppState36965800 = GetMethodInfo(typeof(IVoipApps), "GetVoipAppState"); }
            object token = BeforeMethod(_GetVoipAppState36965800);
            try
            {
                return CalleeContract.GetVoipAppState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetVoipAppState36965800;
        
        public bool SyncUpVoipAppState()
        {
            if (null == _SyncUpVoipAppState254116) { _SyncUpVoipAppState254116 = GetMethodInfo(typeof(IVoipApps), "SyncUpVoipAppState"); }
            object token = BeforeMethod(_SyncUpVoipAppState254116);
            try
            {
                // The bool result of the callee is the only output; the proxy records nothing from
                // it.
                return CalleeContract.SyncUpVoipAppState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _SyncUpVoipAppState254116;
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Resolved against IVoipApps by name and ActionInfo, while the call below goes through
            // IContract.
            if (null == _OnUserAction27090548) { _OnUserAction27090548 = GetMethodInfo(typeof(IVoipApps), "OnUserAction", typeof(ActionInfo)); }
            object token = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _OnUserAction27090548;
        
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (null == _GetPluginState48239842) { _GetPluginState48239842 = GetMethodInfo(typeof(IVoipApps), "GetPluginState"); }
            object token = BeforeMethod(_GetPluginState48239842);
            try
            {
                // Invoked through IContract, like OnUserAction; the result is returned unchanged
                // after AfterMethod runs.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        /// <summary>
        /// Separate from the same-named fields in the other proxy classes, because statics belong
        /// to each class.
        /// </summary>
        static System.Reflection.MethodInfo _GetPluginState48239842;
    }
}

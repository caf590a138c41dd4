/*
 * Forwards every IToast member to the callee contract through the Proxy<IToast> base, using one
 * fixed pattern per method. On first use, the matching interface MethodInfo is resolved by name
 * and parameter types and kept in a static field. BeforeMethod then receives that MethodInfo and
 * hands back an opaque token. The callee is invoked with the caller's arguments unchanged, and
 * AfterMethod is given the token in a finally block. The proxy holds no state beyond those static
 * caches, does no validation, and neither alters nor wraps results or exceptions. OnUserAction and
 * GetPluginState differ only in invoking the callee through IContract.
 */
using System.Collections.Generic;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Callers see this class only as IToast; CalleeContract, inherited from the base, is the
    /// object every method forwards to.
    /// </summary>
    internal sealed class ToastProxy : Proxy<IToast>, IToast
    {
        /// <summary>
        /// Passes all three arguments straight to the Proxy&lt;IToast&gt; constructor; this class
        /// stores none of them itself.
        /// </summary>
        public ToastProxy(System.Type callerContractType, IToast calleeContract, System.Action<System.Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName, string contract, string notificationId)
        {
            // The lookup key is the member name plus the exact parameter type list (string,
            // string, string). If the IToast signature changes, this list must change with it, or
            // the cached MethodInfo no longer describes the member being called.
            if (null == _RemoveToastFromActionCenterByFriendlyName17981635) { _RemoveToastFromActionCenterByFriendlyName17981635 = GetMethodInfo(typeof(IToast), "RemoveToastFromActionCenterByFriendlyName", typeof(string), typeof(string), typeof(string)); }
            // The token is opaque here: it is only carried from BeforeMethod to AfterMethod and
            // never inspected.
            object token = BeforeMethod(_RemoveToastFromActionCenterByFriendlyName17981635);
            try
            {
                // Returning from inside try still runs the finally block, so AfterMethod executes
                // after the callee has produced its result and before that result reaches the
                // caller.
                return CalleeContract.RemoveToastFromActionCenterByFriendlyName(friendlyName, contract, notificationId);
            }
            finally
            {
                // If the callee throws, this still runs and the exception then propagates to the
                // caller unchanged.
                AfterMethod(token);
            }
        }
        /// <summary>
        /// Static, so shared by all ToastProxy instances; null means the MethodInfo has not been
        /// resolved yet.
        /// </summary>
        static System.Reflection.MethodInfo _RemoveToastFromActionCenterByFriendlyName17981635;
        
        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName, string contract, string notificationId)
        {
            // Same three string parameter types as the action-center removal above; only the
            // member name tells the two lookups apart.
            if (null == _RemoveOverlayDialogByFriendlyName39632985) { _RemoveOverlayDialogByFriendlyName39632985 = GetMethodInfo(typeof(IToast), "RemoveOverlayDialogByFriendlyName", typeof(string), typeof(string), typeof(string)); }
            object token = BeforeMethod(_RemoveOverlayDialogByFriendlyName39632985);
            try
            {
                return CalleeContract.RemoveOverlayDialogByFriendlyName(friendlyName, contract, notificationId);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _RemoveOverlayDialogByFriendlyName39632985;
        
        public System.Collections.Generic.IReadOnlyCollection<ToastNotificationModel> GetList()
        {
            // No parameter types are passed, matching GetList's empty parameter list.
            if (null == _GetList67072099) { _GetList67072099 = GetMethodInfo(typeof(IToast), "GetList"); }
            object token = BeforeMethod(_GetList67072099);
            try
            {
                // The callee's collection reference is returned itself; the proxy makes no copy.
                return CalleeContract.GetList();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetList67072099;
        
        public ToastAddRemoveResult Add(ToastNotificationModel toast)
        {
            // One parameter type, ToastNotificationModel, matching Add's single argument.
            if (null == _Add64462922) { _Add64462922 = GetMethodInfo(typeof(IToast), "Add", typeof(ToastNotificationModel)); }
            object token = BeforeMethod(_Add64462922);
            try
            {
                // toast is forwarded without a null check; any validation is left to the callee.
                return CalleeContract.Add(toast);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _Add64462922;
        
        public bool RemoveById(System.Guid id)
        {
            // typeof(System.Guid) must match the value-type parameter exactly for the lookup to
            // find this member.
            if (null == _RemoveById29261955) { _RemoveById29261955 = GetMethodInfo(typeof(IToast), "RemoveById", typeof(System.Guid)); }
            object token = BeforeMethod(_RemoveById29261955);
            try
            {
                return CalleeContract.RemoveById(id);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _RemoveById29261955;
        
        public bool RemoveByContractName(string contractName)
        {
            if (null == _RemoveByContractName115528) { _RemoveByContractName115528 = GetMethodInfo(typeof(IToast), "RemoveByContractName", typeof(string)); }
            object token = BeforeMethod(_RemoveByContractName115528);
            try
            {
                // contractName, including null, is handed to the callee untouched.
                return CalleeContract.RemoveByContractName(contractName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _RemoveByContractName115528;
        
        public bool RemoveAll()
        {
            // No parameter types are passed here, matching RemoveAll's empty parameter list.
            if (null == _RemoveAll62517084) { _RemoveAll62517084 = GetMethodInfo(typeof(IToast), "RemoveAll"); }
            object token = BeforeMethod(_RemoveAll62517084);
            try
            {
                return CalleeContract.RemoveAll();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _RemoveAll62517084;
        
        public bool ActionTriggered(ActionInfo actionInfo)
        {
            if (null == _ActionTriggered36975818) { _ActionTriggered36975818 = GetMethodInfo(typeof(IToast), "ActionTriggered", typeof(ActionInfo)); }
            object token = BeforeMethod(_ActionTriggered36975818);
            try
            {
                // The bool result comes straight from the callee; the proxy never substitutes a
                // value, even when AfterMethod runs.
                return CalleeContract.ActionTriggered(actionInfo);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _ActionTriggered36975818;
        
        public bool DisableByFriendlyName(string friendlyName, string contractName)
        {
            // Two string parameter types, in the order friendlyName then contractName, as the
            // interface declares them.
            if (null == _DisableByFriendlyName27128741) { _DisableByFriendlyName27128741 = GetMethodInfo(typeof(IToast), "DisableByFriendlyName", typeof(string), typeof(string)); }
            object token = BeforeMethod(_DisableByFriendlyName27128741);
            try
            {
                return CalleeContract.DisableByFriendlyName(friendlyName, contractName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _DisableByFriendlyName27128741;
        
        public bool DisableByFriendlyNames(System.Collections.Generic.List<System.Tuple<string, string>> friendlyNamesWithContract)
        {
            // The type passed must be the closed generic List<Tuple<string, string>> exactly as
            // the interface declares it; a different collection type would not describe this
            // member.
            if (null == _DisableByFriendlyNames31761608) { _DisableByFriendlyNames31761608 = GetMethodInfo(typeof(IToast), "DisableByFriendlyNames", typeof(List<System.Tuple<string, string>>)); }
            object token = BeforeMethod(_DisableByFriendlyNames31761608);
            try
            {
                // The caller's list object is handed over as-is, so the callee works on the same
                // instance the caller holds.
                return CalleeContract.DisableByFriendlyNames(friendlyNamesWithContract);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _DisableByFriendlyNames31761608;
        
        public bool EnableByFriendlyName(string friendlyName)
        {
            if (null == _EnableByFriendlyName40719511) { _EnableByFriendlyName40719511 = GetMethodInfo(typeof(IToast), "EnableByFriendlyName", typeof(string)); }
            object token = BeforeMethod(_EnableByFriendlyName40719511);
            try
            {
                return CalleeContract.EnableByFriendlyName(friendlyName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _EnableByFriendlyName40719511;
        
        public bool EnableByFriendlyNames(System.Collections.Generic.List<string> friendlyNames)
        {
            // The type passed is List<string> to match the declared parameter; a change to the
            // interface's collection type must be mirrored here.
            if (null == _EnableByFriendlyNames221115) { _EnableByFriendlyNames221115 = GetMethodInfo(typeof(IToast), "EnableByFriendlyNames", typeof(List<string>)); }
            object token = BeforeMethod(_EnableByFriendlyNames221115);
            try
            {
                return CalleeContract.EnableByFriendlyNames(friendlyNames);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _EnableByFriendlyNames221115;
        
        public bool EnableAllFriendlyNamesByContractName(string contractName)
        {
            if (null == _EnableAllFriendlyNamesByContractName21406185) { _EnableAllFriendlyNamesByContractName21406185 = GetMethodInfo(typeof(IToast), "EnableAllFriendlyNamesByContractName", typeof(string)); }
            object token = BeforeMethod(_EnableAllFriendlyNamesByContractName21406185);
            try
            {
                return CalleeContract.EnableAllFriendlyNamesByContractName(contractName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _EnableAllFriendlyNamesByContractName21406185;
        
        public bool DisableByContractName(string contractName)
        {
            // Same single-string signature as EnableByContractName and RemoveByContractName; each
            // keeps its own cached field keyed by its own name.
            if (null == _DisableByContractName51758747) { _DisableByContractName51758747 = GetMethodInfo(typeof(IToast), "DisableByContractName", typeof(string)); }
            object token = BeforeMethod(_DisableByContractName51758747);
            try
            {
                return CalleeContract.DisableByContractName(contractName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _DisableByContractName51758747;
        
        public bool EnableByContractName(string contractName)
        {
            if (null == _EnableByContractName17951700) { _EnableByContractName17951700 = GetMethodInfo(typeof(IToast), "EnableByContractName", typeof(string)); }
            object token = BeforeMethod(_EnableByContractName17951700);
            try
            {
                return CalleeContract.EnableByContractName(contractName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _EnableByContractName17951700;
        
        public bool EnableAll()
        {
            if (null == _EnableAll42288863) { _EnableAll42288863 = GetMethodInfo(typeof(IToast), "EnableAll"); }
            object token = BeforeMethod(_EnableAll42288863);
            try
            {
                return CalleeContract.EnableAll();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _EnableAll42288863;
        
        public System.Collections.Generic.List<string> GetAllDisabledFriendlyName()
        {
            if (null == _GetAllDisabledFriendlyName47119119) { _GetAllDisabledFriendlyName47119119 = GetMethodInfo(typeof(IToast), "GetAllDisabledFriendlyName"); }
            object token = BeforeMethod(_GetAllDisabledFriendlyName47119119);
            try
            {
                // The list is returned as produced by the callee, so the caller receives that same
                // instance.
                return CalleeContract.GetAllDisabledFriendlyName();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetAllDisabledFriendlyName47119119;
        
        public System.Collections.Generic.List<string> GetAllDisabledFriendlyNameByContractName(string contractName)
        {
            if (null == _GetAllDisabledFriendlyNameByContractName35312255) { _GetAllDisabledFriendlyNameByContractName35312255 = GetMethodInfo(typeof(IToast), "GetAllDisabledFriendlyNameByContractName", typeof(string)); }
            object token = BeforeMethod(_GetAllDisabledFriendlyNameByContractName35312255);
            try
            {
                return CalleeContract.GetAllDisabledFriendlyNameByContractName(contractName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetAllDisabledFriendlyNameByContractName35312255;
        
        public System.Collections.Generic.List<string> GetAllDisabledContractName()
        {
            if (null == _GetAllDisabledContractName45877459) { _GetAllDisabledContractName45877459 = GetMethodInfo(typeof(IToast), "GetAllDisabledContractName"); }
            object token = BeforeMethod(_GetAllDisabledContractName45877459);
            try
            {
                return CalleeContract.GetAllDisabledContractName();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetAllDisabledContractName45877459;
        
        public bool GetGlobalNotificationsEnabled()
        {
            if (null == _GetGlobalNotificationsEnabled52353012) { _GetGlobalNotificationsEnabled52353012 = GetMethodInfo(typeof(IToast), "GetGlobalNotificationsEnabled"); }
            object token = BeforeMethod(_GetGlobalNotificationsEnabled52353012);
            try
            {
                return CalleeContract.GetGlobalNotificationsEnabled();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetGlobalNotificationsEnabled52353012;
        
        public void SetGlobalNotificationsEnabled(bool enabled)
        {
            // typeof(bool) matches the single enabled parameter.
            if (null == _SetGlobalNotificationsEnabled17626839) { _SetGlobalNotificationsEnabled17626839 = GetMethodInfo(typeof(IToast), "SetGlobalNotificationsEnabled", typeof(bool)); }
            object token = BeforeMethod(_SetGlobalNotificationsEnabled17626839);
            try
            {
                // There is no result to return, but the finally block still pairs BeforeMethod
                // with AfterMethod.
                CalleeContract.SetGlobalNotificationsEnabled(enabled);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _SetGlobalNotificationsEnabled17626839;
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // The lookup is resolved against IToast with ActionInfo, while the call below goes
            // through IContract; both must keep naming the same member.
            if (null == _OnUserAction27090548) { _OnUserAction27090548 = GetMethodInfo(typeof(IToast), "OnUserAction", typeof(ActionInfo)); }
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
        /// <summary>
        /// The same field name appears in the other proxies, but static fields belong to each
        /// class, so this cache is separate from theirs.
        /// </summary>
        static System.Reflection.MethodInfo _OnUserAction27090548;
        
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (null == _GetPluginState48239842) { _GetPluginState48239842 = GetMethodInfo(typeof(IToast), "GetPluginState"); }
            object token = BeforeMethod(_GetPluginState48239842);
            try
            {
                // Invoked through IContract, as OnUserAction is, while the MethodInfo above still
                // comes from typeof(IToast).
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetPluginState48239842;
    }
}

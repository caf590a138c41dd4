/*
 * Implements IToast by forwarding each member by string name to the inherited Execute, passing its
 * arguments in declaration order and taking the result type from the generic argument. Add and the
 * two remove-by-friendly-name calls return a ToastAddRemoveResult, the other removal, enable and
 * disable calls return bool, and the GetAllDisabled queries return lists of names. Nothing is
 * validated, cached or combined here, so related calls such as DisableByFriendlyName and
 * GetAllDisabledFriendlyName relate only through what Execute reaches.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class ToastProxy : Proxy<IToast>, IToast, IContract
    {
        public ToastProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName, string contract, string notificationId)
        {
            // The three strings go across in the order friendlyName, contract, notificationId.
            // Swapping them at a call site still compiles, since all three are strings, but sends
            // different values.
            return Execute<ToastAddRemoveResult>("RemoveToastFromActionCenterByFriendlyName", friendlyName, contract, notificationId);
        }

        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName, string contract, string notificationId)
        {
            return Execute<ToastAddRemoveResult>("RemoveOverlayDialogByFriendlyName", friendlyName, contract, notificationId);
        }

        public IReadOnlyCollection<ToastNotificationModel> GetList()
        {
            return Execute<IReadOnlyCollection<ToastNotificationModel>>("GetList");
        }

        public ToastAddRemoveResult Add(ToastNotificationModel toast)
        {
            return Execute<ToastAddRemoveResult>("Add", toast);
        }

        public bool RemoveById(Guid id)
        {
            // The Guid is passed as is, including Guid.Empty, with no check here.
            return Execute<bool>("RemoveById", id);
        }

        public bool RemoveByContractName(string contractName)
        {
            return Execute<bool>("RemoveByContractName", contractName);
        }

        public bool RemoveAll()
        {
            return Execute<bool>("RemoveAll");
        }

        public bool ActionTriggered(ActionInfo actionInfo)
        {
            return Execute<bool>("ActionTriggered", actionInfo);
        }

        public bool DisableByFriendlyName(string friendlyName, string contractName)
        {
            // Disabling takes a friendly name plus a contract name, while EnableByFriendlyName
            // below takes only the friendly name.
            return Execute<bool>("DisableByFriendlyName", friendlyName, contractName);
        }

        public bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract)
        {
            // The list of Tuple<string, string> is forwarded as one argument without unpacking, so
            // the order within each tuple is whatever the caller chose.
            return Execute<bool>("DisableByFriendlyNames", friendlyNamesWithContract);
        }

        public bool EnableByFriendlyName(string friendlyName)
        {
            return Execute<bool>("EnableByFriendlyName", friendlyName);
        }

        public bool EnableByFriendlyNames(List<string> friendlyNames)
        {
            return Execute<bool>("EnableByFriendlyNames", friendlyNames);
        }

        public bool EnableAllFriendlyNamesByContractName(string contractName)
        {
            return Execute<bool>("EnableAllFriendlyNamesByContractName", contractName);
        }

        public bool DisableByContractName(string contractName)
        {
            return Execute<bool>("DisableByContractName", contractName);
        }

        public bool EnableByContractName(string contractName)
        {
            return Execute<bool>("EnableByContractName", contractName);
        }

        public bool EnableAll()
        {
            // Takes no contract or friendly name argument; only the operation name is passed to
            // Execute.
            return Execute<bool>("EnableAll");
        }

        public List<string> GetAllDisabledFriendlyName()
        {
            return Execute<List<string>>("GetAllDisabledFriendlyName");
        }

        public List<string> GetAllDisabledFriendlyNameByContractName(string contractName)
        {
            return Execute<List<string>>("GetAllDisabledFriendlyNameByContractName", contractName);
        }

        public List<string> GetAllDisabledContractName()
        {
            return Execute<List<string>>("GetAllDisabledContractName");
        }

        public bool GetGlobalNotificationsEnabled()
        {
            return Execute<bool>("GetGlobalNotificationsEnabled");
        }

        /// <summary>
        /// The flag is sent with the non-generic Execute, so unlike the enable and disable calls
        /// above, no bool result is returned.
        /// </summary>
        public void SetGlobalNotificationsEnabled(bool enabled)
        {
            Execute("SetGlobalNotificationsEnabled", enabled);
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute("OnUserAction", actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>("GetPluginState");
        }
    }
}

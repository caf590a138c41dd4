using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    public interface IToast : IContract
    {
        ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName, string contract, string notificationId);
        ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName, string contract, string notificationId);
        System.Collections.Generic.IReadOnlyCollection<ToastNotificationModel> GetList();
        ToastAddRemoveResult Add(ToastNotificationModel toast);
        bool RemoveById(System.Guid id);
        bool RemoveByContractName(string contractName);
        bool RemoveAll();
        bool ActionTriggered(ActionInfo actionInfo);
        bool DisableByFriendlyName(string friendlyName, string contractName);
        bool DisableByFriendlyNames(System.Collections.Generic.List<System.Tuple<string, string>> friendlyNamesWithContract);
        bool EnableByFriendlyName(string friendlyName);
        bool EnableByFriendlyNames(System.Collections.Generic.List<string> friendlyNames);
        bool EnableAllFriendlyNamesByContractName(string contractName);
        bool DisableByContractName(string contractName);
        bool EnableByContractName(string contractName);
        bool EnableAll();
        System.Collections.Generic.List<string> GetAllDisabledFriendlyName();
        System.Collections.Generic.List<string> GetAllDisabledFriendlyNameByContractName(string contractName);
        System.Collections.Generic.List<string> GetAllDisabledContractName();
        bool GetGlobalNotificationsEnabled();
        void SetGlobalNotificationsEnabled(bool enabled);
    }

    public enum ToastAddRemoveResult
    {
        Added,
        Failed,
        OK,
        Ok,
        SUCCESS,
        Success,
        UiNotReadyDuringFIDA,
    }

    public class ToastNotificationModel
    {
    }
}

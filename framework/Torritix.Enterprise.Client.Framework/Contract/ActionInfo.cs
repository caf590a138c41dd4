using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// A user's action on a toast or other UI element, routed to the plugin that owns it.
    /// </summary>
    public class ActionInfo
    {
        public ActionInfo(Guid toastId, string friendlyName, string contractName, string action, ActionInfoUserInput userInput = null)
        {
            ToastId = toastId;
            FriendlyName = friendlyName;
            ContractName = contractName;
            Action = action;
            UserInput = userInput ?? new ActionInfoUserInput();
        }

        public Guid ToastId { get; }

        public string FriendlyName { get; }

        public string ContractName { get; }

        public string Action { get; }

        public ActionInfoUserInput UserInput { get; }
    }

    /// <summary>
    /// The values a user entered on a toast, by input key.
    /// </summary>
    public class ActionInfoUserInput : Dictionary<string, string>
    {
    }
}

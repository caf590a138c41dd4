using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Plugin.Toast.Settings
{
    public interface IToastManager
    {
        bool Add(ToastNotificationModel toast);

        IReadOnlyCollection<ToastNotificationModel> GetList();

        IReadOnlyCollection<ToastNotificationModel> GetListByContractName(string contractName);

        IReadOnlyCollection<ToastNotificationModel> GetListByFriendlyName(string friendlyName);

        bool RemoveById(Guid id);

        bool RemoveAll();

        int GetCount();
    }

    /// <summary>
    /// The toasts queued for the UI, in the order they came; one toast per id.
    /// </summary>
    public sealed class ToastManager : IToastManager
    {
        private readonly List<ToastNotificationModel> _Toasts = new List<ToastNotificationModel>();

        public bool Add(ToastNotificationModel toast)
        {
            lock (_Toasts)
            {
                if (toast == null || _Toasts.Any(queued => queued.Id == toast.Id))
                {
                    return false;
                }

                _Toasts.Add(toast);
                return true;
            }
        }

        public IReadOnlyCollection<ToastNotificationModel> GetList()
        {
            lock (_Toasts)
            {
                return _Toasts.ToList();
            }
        }

        public IReadOnlyCollection<ToastNotificationModel> GetListByContractName(string contractName)
        {
            lock (_Toasts)
            {
                return _Toasts.Where(toast => toast.Contract == contractName).ToList();
            }
        }

        public IReadOnlyCollection<ToastNotificationModel> GetListByFriendlyName(string friendlyName)
        {
            lock (_Toasts)
            {
                return _Toasts.Where(toast => toast.FriendlyName == friendlyName).ToList();
            }
        }

        public bool RemoveById(Guid id)
        {
            lock (_Toasts)
            {
                return _Toasts.RemoveAll(toast => toast.Id == id) > 0;
            }
        }

        public bool RemoveAll()
        {
            lock (_Toasts)
            {
                _Toasts.Clear();
                return true;
            }
        }

        public int GetCount()
        {
            lock (_Toasts)
            {
                return _Toasts.Count;
            }
        }
    }
}

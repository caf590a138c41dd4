/*
 * Restores state from storage only when needed, returning a bool result.
 */
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface IRestoreFromStorage
    {
        Task<bool> RestoreFromStorageAsyncIfNeeded();
    }

}

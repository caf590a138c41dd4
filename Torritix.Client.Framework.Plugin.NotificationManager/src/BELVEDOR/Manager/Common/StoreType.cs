/*
 * Lists the five kinds of persisted data; each storage class below passes one member's ToString
 * name to its StorageWrapper.
 */
namespace BELVEDOR.Manager.Common
{
    
    public enum StoreType
    {
        NotificationDetail,
        LatestResponseType,
        OperationHistory,
        OperationResult,
        UserAction,
    }

}

/*
 * Maps the type of an acknowledged operation result to the LatestResponseType used by
 * OperationHistory. Any type other than new, update or remove throws ArgumentException, and
 * UserActivated is never produced here.
 */
using System;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    internal static class OperationResultExtension
    {
        public static LatestResponseType GetLatestResponseType(this IOperationResult operationResult)
        {
            return operationResult.NotificationOperationType switch
            {
                NotificationOperationType.NewNotification => LatestResponseType.NewAcknowledged,
                NotificationOperationType.UpdateNotification => LatestResponseType.UpdateAcknowledged,
                NotificationOperationType.RemoveNotification => LatestResponseType.RemoveAcknowledged,
                _ => throw new ArgumentException("Unknown NotificationOperationType"),
            };
        }
    }
}

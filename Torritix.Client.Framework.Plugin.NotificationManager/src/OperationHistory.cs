/*
 * Keeps one creation operation for a notification, plus at most one update and one removal. From
 * these it works out which operations still need sending to a given session after the last
 * acknowledged response. A history is built either from a single new-notification operation or
 * from a saved OperationHistoryState, which the constructor validates. AddOperation then records
 * later updates and the removal, and ToOperationHistoryState captures the three slots back into a
 * state object. GetUnsentOperations only reads the slots; it never changes them.
 */
using System;
using System.Collections.Generic;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    internal class OperationHistory
    {
        /// <summary>
        /// Set only in a constructor and never replaced. Both constructors reject or fail on a
        /// missing creation operation, so this is always non-null.
        /// </summary>
        private INotificationOperation NewOperation { get; }

        /// <summary>
        /// Holds only the most recent update; each new update overwrites the previous one.
        /// </summary>
        private INotificationOperation UpdateOperation { get; set; }

        /// <summary>
        /// Set at most once, because AddOperation rejects a second removal.
        /// </summary>
        private INotificationOperation RemoveOperation { get; set; }

        /// <summary>
        /// The checks run in order and stop at the first failure: New must exist and be a creation;
        /// Update and Remove, when present, must have their matching types; and both must share
        /// New's NotificationId. The properties are assigned before the checks, but a throw
        /// discards the object anyway.
        /// </summary>
        public OperationHistory(OperationHistoryState state)
        {
            NewOperation = state.NewOperation;
            UpdateOperation = state.UpdateOperation;
            RemoveOperation = state.RemoveOperation;

            if (NewOperation == null)
            {
                throw new InvalidOperationException("NewOperation cannot be null");
            }
            else if (NewOperation.NotificationOperationType != NotificationOperationType.NewNotification)
            {
                throw new InvalidOperationException("NewOperation should be of type NewOperation");
            }
            else if (UpdateOperation != null && UpdateOperation.NotificationOperationType != NotificationOperationType.UpdateNotification)
            {
                throw new InvalidOperationException("UpdateOperation should be of type UpdateOperation");
            }
            else if (RemoveOperation != null && RemoveOperation.NotificationOperationType != NotificationOperationType.RemoveNotification)
            {
                throw new InvalidOperationException("RemoveOperation should be of type RemoveOperation");
            }
            else if (UpdateOperation != null && NewOperation.NotificationParameters.NotificationId != UpdateOperation.NotificationParameters.NotificationId)
            {
                throw new InvalidOperationException("UpdateOperation should have the same NotificationId as NewOperation");
            }
            else if (RemoveOperation != null && NewOperation.NotificationParameters.NotificationId != RemoveOperation.NotificationParameters.NotificationId)
            {
                throw new InvalidOperationException("RemoveOperation should have the same NotificationId as NewOperation");
            }
        }

        /// <summary>
        /// Starts a fresh history. A null operation throws when its type is read.
        /// </summary>
        public OperationHistory(INotificationOperation notificationOperation)
        {
            if (notificationOperation.NotificationOperationType != NotificationOperationType.NewNotification)
            {
                throw new InvalidOperationException("Expecting operation of NewOperation type");
            }

            NewOperation = notificationOperation;
        }

        /// <summary>
        /// Rejects creation operations because that slot is fixed. An update replaces the stored
        /// one, and any operation type other than the three listed leaves the history unchanged.
        /// </summary>
        public void AddOperation(INotificationOperation notificationOperation)
        {
            if (notificationOperation.NotificationOperationType == NotificationOperationType.NewNotification)
            {
                throw new InvalidOperationException("NewOperation already exists for the notificationId");
            }
            else if (notificationOperation.NotificationOperationType == NotificationOperationType.UpdateNotification)
            {
                UpdateOperation = notificationOperation;
            }
            else if (notificationOperation.NotificationOperationType == NotificationOperationType.RemoveNotification)
            {
                if (RemoveOperation != null)
                {
                    throw new InvalidOperationException("RemoveOperation already exists for the notificationId");
                }
                RemoveOperation = notificationOperation;
            }
        }

        /// <summary>
        /// A null response type means nothing has been acknowledged yet for this notification. Any
        /// value outside the four handled ones throws.
        /// </summary>
        public List<INotificationOperation> GetUnsentOperations(LatestResponseType? latestResponseType, string sid)
        {
            if (!latestResponseType.HasValue)
            {
                return GetUnsentOperationsForNull(sid);
            }

            return latestResponseType switch
            {
                LatestResponseType.NewAcknowledged => GetUnsentOperationsForNewAcknowledged(sid),
                LatestResponseType.UpdateAcknowledged => GetUnsentOperationsForUpdateAcknowledged(sid),
                LatestResponseType.RemoveAcknowledged => GetUnsentOperationsForRemoveAcknowledged(),
                LatestResponseType.UserActivated => GetUnsentOperationsForUserActivated(),
                _ => throw new InvalidOperationException("Unknown LatestResponseType."),
            };
        }

        /// <summary>
        /// The resulting state can be passed back to the validating constructor to rebuild an
        /// equivalent history.
        /// </summary>
        public OperationHistoryState ToOperationHistoryState()
        {
            return new OperationHistoryState(NewOperation, UpdateOperation, RemoveOperation);
        }

        /// <summary>
        /// Handles the case where nothing has been acknowledged yet. An applicable removal cancels
        /// the whole sequence, so the list comes back empty. Otherwise New is added before Update.
        /// Example: with New having no Sid, Update having Sid A and a call with sid B, the result
        /// holds only New.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForNull(string sid)
        {
            List<INotificationOperation> notificationOperations = new();

            if (RemoveOperation != null && IsOperationApplicable(RemoveOperation, sid))
            {
                return notificationOperations;
            }

            if (IsOperationApplicable(NewOperation, sid))
            {
                notificationOperations.Add(NewOperation);
            }

            if (UpdateOperation != null && IsOperationApplicable(UpdateOperation, sid))
            {
                notificationOperations.Add(UpdateOperation);
            }

            return notificationOperations;
        }

        /// <summary>
        /// The creation has been acknowledged, so New is not sent again. An applicable removal
        /// takes precedence and the update is then left out, so at most one operation is returned.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForNewAcknowledged(string sid)
        {
            List<INotificationOperation> notificationOperations = new();

            if (RemoveOperation != null && IsOperationApplicable(RemoveOperation, sid))
            {
                notificationOperations.Add(RemoveOperation);
            }
            else if (UpdateOperation != null && IsOperationApplicable(UpdateOperation, sid))
            {
                notificationOperations.Add(UpdateOperation);
            }

            return notificationOperations;
        }

        /// <summary>
        /// An update acknowledgement requires a stored update, so a missing one throws, unless an
        /// applicable removal is present. In that case the removal is returned and the update check
        /// is skipped.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForUpdateAcknowledged(string sid)
        {
            List<INotificationOperation> notificationOperations = new();

            if (RemoveOperation != null && IsOperationApplicable(RemoveOperation, sid))
            {
                notificationOperations.Add(RemoveOperation);
            }
            else
            {
                if (UpdateOperation == null)
                {
                    throw new InvalidOperationException("UpdateNotificationOperation should not be null");
                }

                if (IsOperationApplicable(UpdateOperation, sid))
                {
                    notificationOperations.Add(UpdateOperation);
                }
            }

            return notificationOperations;
        }

        /// <summary>
        /// After a removal is acknowledged nothing remains to send. The null check only confirms
        /// that the acknowledgement matches the recorded history.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForRemoveAcknowledged()
        {
            List<INotificationOperation> notificationOperations = new();

            if (RemoveOperation == null)
            {
                throw new InvalidOperationException("RemoveNotificationOperation should not be null");
            }

            return notificationOperations;
        }

        /// <summary>
        /// After user activation, no operation is returned, whatever the slots hold.
        /// </summary>
        private static List<INotificationOperation> GetUnsentOperationsForUserActivated()
        {
            return new List<INotificationOperation>();
        }

        /// <summary>
        /// An operation with no Sid applies to every session. Otherwise its Sid must equal sid by
        /// ordinal comparison, so a null sid matches only operations that have no Sid.
        /// </summary>
        private static bool IsOperationApplicable(INotificationOperation operation, string sid)
        {
            return operation.NotificationParameters.Sid == null ||
                string.Equals(operation.NotificationParameters.Sid, sid);
        }
    }

    /// <summary>
    /// Plain snapshot of the three slots with no checks of its own. Validation happens when the
    /// snapshot is passed to OperationHistory.
    /// </summary>
    internal class OperationHistoryState
    {
        public INotificationOperation NewOperation { get; }

        public INotificationOperation UpdateOperation { get; }

        public INotificationOperation RemoveOperation { get; }

        public OperationHistoryState(INotificationOperation newOperation, INotificationOperation updateOperation = null, INotificationOperation removeOperation = null)
        {
            NewOperation = newOperation;
            UpdateOperation = updateOperation;
            RemoveOperation = removeOperation;
        }
    }
}

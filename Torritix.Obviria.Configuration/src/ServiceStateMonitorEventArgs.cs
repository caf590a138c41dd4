using System;
using static Torritix.Obviria.Configuration.ServiceStateMonitor;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// A service state transition seen by <see cref="ServiceStateMonitor"/>.
    /// </summary>
    public class ServiceStateChangedEventArgs : EventArgs
    {
        public ServiceStates PriorState { get; }
        public ServiceStates NewState { get; }
        public long TransitionSequence { get; }
        public DateTime StateChangedTime { get; }
        public bool ScheduledAction { get; }

        public ServiceStateChangedEventArgs(ServiceStates previousState, ServiceStates currentState, long transitionSequence, DateTime stateChangedTime, bool scheduledAction)
        {
            PriorState = previousState;
            NewState = currentState;
            TransitionSequence = transitionSequence;
            StateChangedTime = stateChangedTime;
            ScheduledAction = scheduledAction;
        }
    }

    public class HeatbeatEventArgs : EventArgs
    {
        public long Heartbeat { get; }

        public HeatbeatEventArgs(long heartbeat)
        {
            Heartbeat = heartbeat;
        }
    }

    public class NotificationEventArgs : EventArgs
    {
        public long NotificationSequence { get; }
        public string Content { get; }

        public NotificationEventArgs(long notificationSequence, string content)
        {
            NotificationSequence = notificationSequence;
            Content = content;
        }
    }

    /// <summary>
    /// A snapshot of the progress of the service's current operation.
    /// </summary>
    public class OperationProgressChangedEventArgs : EventArgs
    {
        public long ProgressSequence { get; }
        public string OperationId { get; }
        public string OperationName { get; }
        public string ProgressItemName { get; }
        public int ProgressCurrentItem { get; }
        public int ProgressTotalItems { get; }
        public long ProgressBytesDownloaded { get; }
        public long ProgressTotalBytesToDownload { get; }
        public float ProgressStageCompletion { get; }
        public float ProgressCompletion { get; }
        public string ProgressStage { get; }
        public OperationCategory BusyCategory { get; }
        public EstimatedDuration RemainingDuration { get; }
        public bool ProgressCompleted { get; }
        public bool ProgressFaulted { get; }
        public bool ProgressCancelRequested { get; }
        public bool ProgressCanceled { get; }
        public string ProgressItemId { get; }

        public OperationProgressChangedEventArgs(long progressSequence, string operationId, string operationName, string progressItemName,
            int progressCurrentItem, int progressTotalItems, long progressBytesDownloaded, long progressTotalBytesToDownload,
            float progressStageCompletion, float progressCompletion, string progressStage, OperationCategory busyCategory,
            EstimatedDuration remainingDuration, bool progressCompleted, bool progressFaulted, bool progressCancelRequested,
            bool progressCanceled, string progressItemId)
        {
            ProgressSequence = progressSequence;
            OperationId = operationId;
            OperationName = operationName;
            ProgressItemName = progressItemName;
            ProgressCurrentItem = progressCurrentItem;
            ProgressTotalItems = progressTotalItems;
            ProgressBytesDownloaded = progressBytesDownloaded;
            ProgressTotalBytesToDownload = progressTotalBytesToDownload;
            ProgressStageCompletion = progressStageCompletion;
            ProgressCompletion = progressCompletion;
            ProgressStage = progressStage;
            BusyCategory = busyCategory;
            RemainingDuration = remainingDuration;
            ProgressCompleted = progressCompleted;
            ProgressFaulted = progressFaulted;
            ProgressCancelRequested = progressCancelRequested;
            ProgressCanceled = progressCanceled;
            ProgressItemId = progressItemId;
        }
    }

    /// <summary>
    /// Hands out the process's one <see cref="ServiceStateMonitor"/>: the publishing side in the service
    /// (a non-interactive process), the reading side elsewhere.
    /// </summary>
    public static class StateMonitorFactory
    {
        private static readonly Lazy<ServiceStateMonitor> _Instance = new Lazy<ServiceStateMonitor>(() => new ServiceStateMonitor(!Environment.UserInteractive));

        public static ServiceStateMonitor GetInstance() => _Instance.Value;
    }
}

/*
 * Defines the trigger and state enumerations for the notification plugin's state machine. Both
 * start with None, so a default-initialized value of either type is None.
 */
namespace BELVEDOR.Systray.NotificationPlugin
{
    internal static class StateMachineDefinitions
    {
        public enum Triggers
        {
            None,
            CheckForOobeComplete,
            CheckForManagerStart,
            Initialize,
            GoToRunning,
            GetNextOperation,
            WaitForOperation,
            GoToError,
            GoToSessionLock,
            GoToSessionUnlock
        }

        /// <summary>
        /// Most state names pair with a trigger name, either the same name or the name after
        /// "GoTo"; Start has no such trigger.
        /// </summary>
        public enum SystrayNotificationPluginStates
        {
            None,
            Start,
            WaitForOobeComplete,
            WaitForManagerStart,
            Initialize,
            Running,
            Error,
            GetNextOperation,
            WaitForOperation,
            SessionLock,
            SessionUnLock
        }
    }
}

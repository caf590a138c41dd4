namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// What the service control manager does when the agent's process ends unexpectedly.
    /// </summary>
    public enum FailureAction
    {
        None,
        Restart,
        RestartSessionProcesses
    }
}

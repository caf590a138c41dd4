namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants
{
    /// <summary>
    /// Zero is ServiceNotRunning, which is also what an unassigned field of this type holds.
    /// </summary>
    public enum FailReason
    {
        ServiceNotRunning = 0, // If ICS service not Running
        ServiceUnavailable = 1, //Error reading service status
        ServiceStartFailed = 2, // Error starting service
        ServiceStopFailed = 3 // Error stopping service
    }  
}

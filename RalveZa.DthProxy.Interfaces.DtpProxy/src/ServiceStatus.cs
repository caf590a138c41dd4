using System;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public enum StatusType
    {
        /// <summary>
        /// None is 0, so an unset Status reads as None rather than StartService.
        /// </summary>
        None = 0,
        StartService = 1,
        InService = 2,
        EndService = 3,
    }

    public class ServiceStatus
    {
        public string Description;                  // Description of the action driving status change
        public StatusType Status;                   // Type of Status change. Defines whether the resultant data relates to start or end of particular action.
        /// <summary>
        /// Nullable, so a status with no recorded time stays null.
        /// </summary>
        public DateTimeOffset? Timetamp;            // Timestamp of method recorded
    }
}

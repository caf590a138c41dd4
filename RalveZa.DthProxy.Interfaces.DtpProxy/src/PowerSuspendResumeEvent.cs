/*
 * Records one power transition, such as suspend, resume, or entering or leaving modern standby,
 * with an optional timestamp.
 */
using System;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public enum SuspendResumeEventType
    {
        None = 0,
        Suspend = 1,
        Resume = 2,
        ModernStandby = 3,
        ResumeFromModernStandby = 4,
    }

    public class SuspendResumeEvent
    {
        public SuspendResumeEventType Type;
        public DateTimeOffset? Timestamp;
    }
}

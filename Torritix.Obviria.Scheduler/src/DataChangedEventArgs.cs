/*
 * Tells DataChanged handlers the ChangeSource of a stored-events change; Scheduler reloads its
 * list only for External changes.
 */
using System;

namespace Torritix.Obviria.Scheduler
{
    public sealed class DataChangedEventArgs: EventArgs
    {
        public ChangeSource ChangeSource { get; }

        internal DataChangedEventArgs(ChangeSource changeSource) => ChangeSource = changeSource;
    }
}

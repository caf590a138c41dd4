using System;

namespace Torritix.Client.Framework.Common.Sessions
{
    /// <summary>
    /// Tells whether Windows setup (OOBE) has completed for the session, and when it does.
    /// </summary>
    public interface IOobeDetection
    {
        event EventHandler OobeCompleted;

        bool IsOobeComplete();
    }
}

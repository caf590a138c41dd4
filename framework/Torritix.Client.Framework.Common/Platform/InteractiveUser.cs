using System;
using System.Security.Principal;

namespace Torritix.Client.Framework.Helper
{
    /// <summary>
    /// The Windows user this process runs for (the systray's and the console's user).
    /// </summary>
    public sealed class InteractiveUser : IDisposable
    {
        private readonly WindowsIdentity _identity;

        private InteractiveUser(WindowsIdentity identity)
        {
            _identity = identity;
        }

        public string Sid => _identity.User?.Value;

        public static InteractiveUser FindCurrent() => new InteractiveUser(WindowsIdentity.GetCurrent());

        public void Dispose() => _identity.Dispose();
    }
}

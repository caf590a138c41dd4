using System.Security.Principal;

namespace Torritix.TechHub.Common.Utilities;

/// <summary>
/// The identity the current thread runs under.
/// </summary>
public static class UserImpersonator
{
    public static WindowsIdentity GetCurrentUser() => WindowsIdentity.GetCurrent();
}

using System.Security.AccessControl;
using System.Security.Principal;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Restricts files and folders of the service to the system and the administrators (on Unix: to the owner),
/// and checks that nobody else was given access.
/// </summary>
public static class AclHelper
{
    private const UnixFileMode OthersAccess = UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.GroupExecute |
                                              UnixFileMode.OtherRead | UnixFileMode.OtherWrite | UnixFileMode.OtherExecute;

    private static readonly SecurityIdentifier[] Trusted =
        OperatingSystem.IsWindows()
            ? [new(WellKnownSidType.LocalSystemSid, null), new(WellKnownSidType.BuiltinAdministratorsSid, null)]
            : [];

    public static bool SetAccessRules(FileSystemInfo item)
    {
        if (!OperatingSystem.IsWindows())
        {
            item.UnixFileMode &= ~OthersAccess;
            return true;
        }

        var inherit = item is DirectoryInfo ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
        FileSystemSecurity security = item is DirectoryInfo ? new DirectorySecurity() : new FileSecurity();
        security.SetAccessRuleProtection(true, false);
        security.SetOwner(Trusted[1]);
        foreach (var sid in Trusted)
        {
            security.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, inherit, PropagationFlags.None, AccessControlType.Allow));
        }

        if (item is DirectoryInfo d)
        {
            d.SetAccessControl((DirectorySecurity)security);
        }
        else
        {
            ((FileInfo)item).SetAccessControl((FileSecurity)security);
        }

        return true;
    }

    /// <summary>True when only the trusted accounts (the owner on Unix) have access; otherwise reports the rules it found.</summary>
    public static bool CheckAccessRules(FileSystemInfo item, Action<string> report)
    {
        if (!OperatingSystem.IsWindows())
        {
            var mode = item.UnixFileMode;
            if ((mode & OthersAccess) == 0)
            {
                return true;
            }

            report?.Invoke($"mode {mode}");
            return false;
        }

        FileSystemSecurity security = item is DirectoryInfo d ? d.GetAccessControl() : ((FileInfo)item).GetAccessControl();
        var rules = security.GetAccessRules(true, true, typeof(SecurityIdentifier)).Cast<FileSystemAccessRule>().ToList();
        var untrusted = rules.Where(r => r.AccessControlType == AccessControlType.Allow && !Trusted.Contains(r.IdentityReference)).ToList();
        if (untrusted.Count == 0)
        {
            return true;
        }

        report?.Invoke(string.Join("\n", untrusted.Select(r => $"{r.IdentityReference}: {r.FileSystemRights}")));
        return false;
    }
}

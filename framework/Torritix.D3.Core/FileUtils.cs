using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Torritix.D3.Core.Helpers
{
    public static class FileUtils
    {
        /// <summary>Creates the folder (and its parents); on Windows it grants full control to SYSTEM and Administrators only.</summary>
        public static void CreateSecureDirectory(string path)
        {
            var info = Directory.CreateDirectory(path);
            if (!OperatingSystem.IsWindows())
                return;
            var security = new DirectorySecurity();
            security.SetAccessRuleProtection(true, false);
            foreach (var sid in new[] { WellKnownSidType.LocalSystemSid, WellKnownSidType.BuiltinAdministratorsSid })
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            info.SetAccessControl(security);
        }
    }
}

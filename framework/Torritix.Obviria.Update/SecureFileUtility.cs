using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Keeps the service's download folders writable by SYSTEM and administrators only (Windows ACLs).
    /// </summary>
    public static class SecureFileUtility
    {
        /// <summary>
        /// Sets the folder's ACL to full control for SYSTEM and administrators, read and execute for users,
        /// without inherited rules; sub-folders get the same unless <paramref name="noRecursion"/>.
        /// </summary>
        public static bool SecureDirectoryTree(DirectoryInfo directory, bool executionFolderOnly, bool noRecursion, ILog logger, bool throwOnFailure = false)
        {
            try
            {
                var security = new DirectorySecurity();
                security.SetAccessRuleProtection(true, false);
                var inheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                if (executionFolderOnly)
                {
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.ReadAndExecute, inheritance, PropagationFlags.None, AccessControlType.Allow));
                }
                directory.Create();
                directory.SetAccessControl(security);
                if (!noRecursion)
                {
                    foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                    {
                        if (!SecureDirectoryTree(subDirectory, executionFolderOnly, false, logger, throwOnFailure))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) when (!throwOnFailure)
            {
                logger?.Warn("Unable to secure " + directory.FullName, ex);
                return false;
            }
        }

        public static void ReportSecureDirectoryTreeResults(ILog logger, string path)
        {
            try
            {
                DirectorySecurity security = new DirectoryInfo(path).GetAccessControl();
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    logger.Info($"{path}: {rule.AccessControlType} {rule.IdentityReference} {rule.FileSystemRights}{(rule.IsInherited ? " (inherited)" : string.Empty)}");
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Unable to read the access rules of " + path, ex);
            }
        }
    }
}

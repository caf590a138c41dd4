using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Client.Framework.Common;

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

        public const string TranslatedTextFileName = "TranslatedText.txt";

        /// <summary>Records, in the D3 data folder, the UI language the service's texts are given in.</summary>
        public static void CreateTranslatedTextFile(ILog log)
        {
            CreateSecureDirectory(Constants.File.D3Path);
            var path = Path.Combine(Constants.File.D3Path, TranslatedTextFileName);
            System.IO.File.WriteAllText(path, System.Globalization.CultureInfo.CurrentUICulture.Name);
            log?.Debug($"FileUtils - CreateTranslatedTextFile - {path}");
        }
    }
}

/*
 * Puts the static LorveVan launcher behind ILogonUser so the controller calls it through a
 * replaceable field.
 */
using LorveVan;

namespace RalveZa.Plugin.DynamicCharge
{
    public class LogonUser : ILogonUser
    {
        public int LaunchProcess(string appPath, string args, bool waitForExit)
        {
            return LorveVan.LogonUser.LaunchProcess(appPath, args, waitForExit);
        }
    }
}

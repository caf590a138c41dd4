/*
 * Declares launching an app with arguments, optionally waiting for exit, returning an int.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    public interface ILogonUser
    {
        int LaunchProcess(string appPath, string args, bool waitForExit);
    }
}

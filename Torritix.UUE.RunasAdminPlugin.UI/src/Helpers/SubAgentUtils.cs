/*
 * Writes the DWORD value 2 into the Command value under a fixed HKLM subagent registration key,
 * which is opened for writing. Any exception, such as missing rights or access denied, is logged
 * through the injected ILog instead of being thrown.
 */
namespace Torritix.UUE.RunasAdminPlugin.UI.Helpers;

using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using System;

interface ISubAgentUtils
{
    void RestartSystray();
}

class SubAgentUtils : ISubAgentUtils
{
    /// <summary>
    ///  Systray subagent registry path
    /// </summary>
    private static readonly string _SystraySubAgentRegistryPath = @"SOFTWARE\\TORRITIX\\Torritix TechHub\\AgentRegistration\\{827d5fed-4299-4ff0-859b-fb624a41180e}";

    /// <summary>
    /// The log
    /// </summary>
    private readonly ILog _log;

    public SubAgentUtils(ILog log)
    {
        _log = log;
    }

    public void RestartSystray()
    {
        try
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(_SystraySubAgentRegistryPath, true);
            // If the key does not exist, OpenSubKey returns null, so nothing is written and
            // nothing is logged.
            key?.SetValue("Command", 2, RegistryValueKind.DWord);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "RestartSystray raised an exception");
        }
    }
}

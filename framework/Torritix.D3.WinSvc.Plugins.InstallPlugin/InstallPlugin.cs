using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.Plugins.InstallPlugin
{
    /// <summary>Installs a downloaded entitlement (D3Service.StartInstallAsync runs the task through the loader by name).</summary>
    [Export(typeof(Plugin))]
    public sealed class InstallPlugin : Plugin
    {
        [ImportingConstructor]
        public InstallPlugin(IClientDataRepository repository, ILog log) : base(repository, log)
        {
            Tasks = new List<PluginTask>
            {
                new InstallPluginTask(repository, log)
            };
        }
    }

    /// <summary>
    /// Checks the downloaded file's hash, runs the installer from the download folder and keeps the entitlement's
    /// Install row and ClientApplication status as GetInstallProgressAsync reads them.
    /// </summary>
    public sealed class InstallPluginTask : PluginTask
    {
        public InstallPluginTask(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        protected override async Task<RulesetResult> ExecuteTask(PluginContext context = null)
        {
            // The scheduler also runs every task once at start, without parameters: then there is nothing to install.
            var p = context?.Parameters;
            if (p == null || !p.ContainsKey("MessageId"))
                return new RulesetResult { Outcome = RuleOutcomes.Fail };
            var id = p["MessageId"].ToString();
            var folder = (string)p["LocalLocation"];
            var install = Repository.Where<Install>(i => i.MessageId == id).FirstOrDefault() ?? new Install { MessageId = id, CreateDate = DateTime.UtcNow };
            var app = Repository.Select<ClientApplication>().FirstOrDefault(a => a.MessageId.ToString() == id);
            var status = ClientApplicationStatus.InstallFailed;
            try
            {
                var file = Path.Combine(folder, ((string)p["FileName"]).Replace("{$DestinationFolder}", "").TrimStart('\\'));
                if ((bool)p["DoCheckHash"] && !Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file))).Equals((string)p["Hash"], StringComparison.OrdinalIgnoreCase))
                {
                    status = ClientApplicationStatus.HashFailedValidation;
                    Log?.Error($"InstallPluginTask - ExecuteTask - {id}: {file} does not match its hash; it is not installed");
                }
                else
                {
                    Save(install, InstallStatus.InstallInProgress, 80, app, ClientApplicationStatus.InstallStarted);
                    var args = ((string)p[(bool)p["IsSilentInstall"] ? "SilentCommandArgs" : "InteractiveCommandArgs"] ?? "").Replace("{$SerialKey}", (string)p["LicenseKey"]);
                    var exitCode = Run(folder, (string)p["InstallerName"], args);
                    Log?.Info($"InstallPluginTask - ExecuteTask - {id}: {p["InstallerName"]} exited with {exitCode}");
                    // 3010: installed, a restart is needed. The app's custom script runs next; its registry key shows it is installed.
                    if ((exitCode == 0 || exitCode == 3010)
                        && (string.IsNullOrEmpty((string)p["CustomScript"]) || Run(folder, (string)p["CustomScript"], "") == 0)
                        && (string.IsNullOrEmpty((string)p["RegistryKey"]) || KeyExists((string)p["RegistryKey"])))
                    {
                        status = ClientApplicationStatus.InstallSucceeded;
                        if (app != null)
                        {
                            app.InstallDate = DateTime.UtcNow;
                            app.IsRebootNeeded |= exitCode == 3010;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log?.Error(ex, $"InstallPluginTask - ExecuteTask - {id} failed");
            }
            var installed = status == ClientApplicationStatus.InstallSucceeded;
            Save(install, installed ? InstallStatus.InstallComplete : InstallStatus.InstallFailed, installed ? 100 : 0, app, status);
            return new RulesetResult { Outcome = installed ? RuleOutcomes.Pass : RuleOutcomes.Fail };
        }

        // The Install row tells that the install runs before the app does, and the app its outcome before the row
        // ends it: a poll in between still reads a running install.
        void Save(Install install, InstallStatus status, int progress, ClientApplication app, ClientApplicationStatus appStatus)
        {
            install.Status = status;
            install.InstallProgress = progress;
            install.UpdateDate = DateTime.UtcNow;
            if (status == InstallStatus.InstallInProgress)
                Repository.Update(install);
            if (app != null)
            {
                app.ApplicationStatus = appStatus;
                Repository.Update(app);
            }
            if (status != InstallStatus.InstallInProgress)
                Repository.Update(install);
        }

        static int Run(string folder, string name, string args)
        {
            var path = Path.Combine(folder, name);
            // An .msi runs through msiexec.
            var msi = string.Equals(Path.GetExtension(path), ".msi", StringComparison.OrdinalIgnoreCase);
            using var process = Process.Start(new ProcessStartInfo(msi ? "msiexec" : path, msi ? $"/i \"{path}\" {args}" : args) { WorkingDirectory = folder, UseShellExecute = false });
            process.WaitForExit();
            return process.ExitCode;
        }

        static bool KeyExists(string key)
        {
            using var found = Registry.LocalMachine.OpenSubKey(key);
            return found != null;
        }
    }
}

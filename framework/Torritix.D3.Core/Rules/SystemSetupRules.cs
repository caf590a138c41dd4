using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.D3.Core.Common;

namespace Torritix.D3.Rules
{
    /// <summary>Passes while Windows setup (HKLM\SYSTEM\Setup) reports the given phase in progress; fails when it doesn't or can't be read.</summary>
    public abstract class SystemSetupRule
    {
        readonly string _valueName;

        protected SystemSetupRule(string valueName) => _valueName = valueName;

        public Task<RulesetResult> Execute(PluginContext context)
        {
            using var key = Registry.LocalMachine?.OpenSubKey(@"SYSTEM\Setup");
            var inProgress = Convert.ToInt32(key?.GetValue(_valueName) ?? 0) == 1;
            return Task.FromResult(new RulesetResult { Outcome = inProgress ? RuleOutcomes.Passed : RuleOutcomes.Failed });
        }
    }

    /// <summary>Passes while the machine is in audit mode.</summary>
    public class SystemInAuditMode : SystemSetupRule
    {
        public SystemInAuditMode() : base("AuditInProgress") { }
    }

    /// <summary>Passes while the out-of-box experience runs.</summary>
    public class SystemOobeInProgress : SystemSetupRule
    {
        public SystemOobeInProgress() : base("OOBEInProgress") { }
    }
}

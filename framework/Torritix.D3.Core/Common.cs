using System.Collections.Generic;

namespace Torritix.D3.Core.Common
{
    /// <summary>The outcome of a rule or of a plugin task's run.</summary>
    /// <remarks>The parts name the same two outcomes several ways; the names are aliases.</remarks>
    public enum RuleOutcomes
    {
        RuleSucceeded = 0, Passed = RuleSucceeded, Pass = RuleSucceeded,
        RuleFailed = 1, Failed = RuleFailed, Fail = RuleFailed
    }

    public class RulesetResult
    {
        public RuleOutcomes Outcome { get; set; }
        public bool Passed => Outcome == RuleOutcomes.Passed;
    }

    /// <summary>What the host hands a plugin task when it runs it.</summary>
    public class PluginContext
    {
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
    }
}

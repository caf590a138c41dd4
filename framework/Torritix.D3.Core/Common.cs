using System.Collections.Generic;

namespace Torritix.D3.Core.Common
{
    /// <summary>The outcome of a rule or of a plugin task's run.</summary>
    public enum RuleOutcomes { RuleSucceeded, RuleFailed, Pass, Fail }

    public class RulesetResult
    {
        public RuleOutcomes Outcome { get; set; }
    }

    /// <summary>What the host hands a plugin task when it runs it.</summary>
    public class PluginContext
    {
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }
}

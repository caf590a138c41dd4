using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem
{
    public class GainsResultItem
    {
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem
{
    public class PowerResultItem : GainsResultItem
    {
        public int ChargeModeChange { get; set; }

        public string CurrentMode { get; set; }
    }

    public class PowerSwitchedResultItem : GainsResultItem
    {
        public string FromMode { get; set; }

        public string ToMode { get; set; }
    }

    public class UpdResultItem : GainsResultItem
    {
        public int WalkAwayLockTriggerredCount { get; set; }

        public int OnlookerDetectedTriggerredCount { get; set; }
    }

    public class AudioResultItem : GainsResultItem
    {
        public TimeSpan SumOfNoiseFilteringTime { get; set; }
    }

    public class NetworkResultItem : GainsResultItem
    {
        public int NetworkScore { get; set; }

        public int NetworkScoreCount { get; set; }

        public int VoiceModeCount { get; set; }

        public int DataPrioritizationCount { get; set; }
    }

    public class AdaptiveWorkloadOptimizationResultItem : GainsResultItem
    {
        public int ActivatedCount { get; set; }
    }
}

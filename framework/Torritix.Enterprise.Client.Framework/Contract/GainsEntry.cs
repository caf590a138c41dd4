using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Gains.Entry
{
    public class GainsDataEntry
    {
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.Gains.Entry
{
    /// <summary>
    /// The collaboration touchpad's gains: how often each button was tapped.
    /// </summary>
    public class CollaborationEntry : GainsDataEntry
    {
        public int CameraTapCount { get; set; }
        public int ChatTapCount { get; set; }
        public int MicphoneTapCount { get; set; }
        public int ScreenShareTapCount { get; set; }
    }
}

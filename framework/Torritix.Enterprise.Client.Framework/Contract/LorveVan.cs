using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.LorveVan
{
    public interface ILorveVan : IContract
    {
        void SetGUIOnboardingComplete(bool value);
        bool GetGUIOnboardingComplete();
        void SetGUIFirstLaunchedFlag(bool value);
        bool GetGUIFirstLaunchedFlag();
        void StartSSBTimer(string type, string id, int duration, bool overwrite);
        bool ActionTriggered(ActionInfo actionInfo);
        bool IsInQuietPeriod();
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.LorveVan
{
    /// <summary>
    /// The status of a suggestion, sticky banner or link (under "ILorveVan.&lt;Group&gt;.&lt;Id&gt;.Status"): Eligible, then
    /// Pending, then Active (shown), then Inactive (dismissed or timed out); Disabled is off for good. The timers
    /// enable and disable (Enable, Disable). 087's StickyBannerStatus converts to it by member name.
    /// </summary>
    public enum DisplayableElementStatus
    {
        Active,
        Inactive,
        Disabled,
        Eligible,
        Pending,
        Enable = Active,
        Disable = Inactive,
    }
}

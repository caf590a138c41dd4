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
    /// The status of a suggestion, sticky banner or link: Active is shown, Inactive is not (dismissed or timed
    /// out), Disabled is off for good. The timers enable and disable (Enable, Disable).
    /// </summary>
    public enum DisplayableElementStatus
    {
        Active,
        Inactive,
        Disabled,
        Enable = Active,
        Disable = Inactive,
    }
}

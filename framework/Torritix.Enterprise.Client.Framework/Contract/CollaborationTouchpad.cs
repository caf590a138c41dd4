using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad
{
    public interface ICollaborationTouchpad : IContract
    {
        State GetCurrentState();
        bool IsSupportBiDirectionSwipe();
        bool IsCTPPresent();
        void SetCtpGuiPageLaunched();
    }

    public enum State
    {
        Activated,
        Deactivated,
        NoMeeting,
        NotAvailable,
        OFF,
        Swipe_off,
        Tablet,
        TabletMode_off,
    }
}

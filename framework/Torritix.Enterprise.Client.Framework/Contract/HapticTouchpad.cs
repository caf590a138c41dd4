using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad
{
    public interface IHapticTouchpad : IContract
    {
        bool EnableHapticFeedback(bool enable);
        bool IsHapticFeedbackEnabled();
        bool SetHapticFeedbackIntensity(IntensityLevel level);
        IntensityLevel GetHapticFeedbackIntensity();
    }

    public class IntensityLevel
    {
    }
}

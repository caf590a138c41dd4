/*
 * Carries whether a takeover screen is displayed; the flag is set only through the constructor and
 * never changes afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models
{
    [ExcludeFromCodeCoverage]
    public class TakeoverScreenModel
    {
        public bool IsTakeOverScreenDisplayed { get; }

        public TakeoverScreenModel(bool isDisplayed)
        {
            IsTakeOverScreenDisplayed = isDisplayed;
        }
    }
}

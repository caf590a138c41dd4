/*
 * Carries whether the user requested a preview, as a settable flag that defaults to false.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models
{
    [ExcludeFromCodeCoverage]
    public class LookAwayDetectPayload
    {
        /// <summary>
        /// User Preview Request
        /// </summary>
        public bool IsPreviewClicked { get; set; }
    }
}

/*
 * Holds three settable flags that record user consent and tutorial actions; each is false by
 * default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.TakeOverScreen.Models
{
    [ExcludeFromCodeCoverage]

    public class UserActions
    {
        public bool UserConsentAction { get; set; }

        public bool UserConsentAccepted { get; set; }

        public bool LadPreviewTutorialAction { get; set; }
    }
}

/*
 * Carries whether audio is enabled, fixed at construction, plus a CanUpdateLayout flag that stays
 * settable afterwards.
 */
using Torritix.Client.Framework.Common;

namespace Torritix.UUE.CoreInterfaces.Audio.Models
{
    public class AudioPayload
    {
        public bool IsEnabled { get; }         
        public bool CanUpdateLayout { get; set; }

        public AudioPayload(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}

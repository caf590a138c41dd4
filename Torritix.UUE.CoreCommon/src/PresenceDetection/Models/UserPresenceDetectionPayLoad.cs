/*
 * Carries an enabled flag as a payload, fixed by the constructor and read-only afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models;

[ExcludeFromCodeCoverage]
public class UserPresenceDetectionPayload
{
    public bool IsEnabled { get; }

    public UserPresenceDetectionPayload(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }
}

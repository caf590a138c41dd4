/*
 * Carries one enabled flag, which is fixed at construction because the property has no setter.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Network.Models;

[ExcludeFromCodeCoverage]
public class NetworkPayload
{
    public bool IsEnabled { get; }

    public NetworkPayload(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }
}

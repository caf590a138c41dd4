/*
 * Carries a processing flag as a payload; it is fixed at construction and read-only afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models;

[ExcludeFromCodeCoverage]
public class ICSTServiceLoadingPayload
{
    public bool IsProcessing { get; }

    public ICSTServiceLoadingPayload(bool isProcessing)
    {
        IsProcessing = isProcessing;
    }
}

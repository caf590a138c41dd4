/*
 * Creates a new source that is cancelled when either the given source's token or the extra token
 * cancels; callers dispose it.
 */
namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class CancellationTokenSourceExtension
{
    public static CancellationTokenSource LinkToken(this CancellationTokenSource cts, CancellationToken ct)
        => CancellationTokenSource.CreateLinkedTokenSource(cts.Token, ct);
}

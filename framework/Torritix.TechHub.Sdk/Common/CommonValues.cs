namespace Torritix.TechHub.Sdk.Common;

/// <summary>
/// Values datatype declarations share.
/// </summary>
public static class CommonValues
{
    public static readonly Version Version1 = new(1, 0, 0, 0);
}

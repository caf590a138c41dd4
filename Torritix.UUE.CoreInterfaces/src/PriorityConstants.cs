using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreInterfaces;

/// <summary>
/// Lower values come first: NonApplicableSystem 1, RunasAdmin 2, HeadlessMode 3, ServiceLoading 10,
/// Onboarding 90.
/// </summary>
[ExcludeFromCodeCoverage]
public static class PriorityConstants
{
    public const int NonApplicableSystem = 1;

    public const int RunasAdmin = 2;

    public const int HeadlessMode = 3;

    public const int ServiceLoading = 10;

    // IOWhile this is not high priority, it needs to run before feedback because of CWS.
    public const int Onboarding = 90;
}

namespace Torritix.TechHub.Transmission;

/// <summary>The version this plugin reports, the suite's version as its sibling plugins state it.</summary>
internal static class Resources
{
    public const string SolutionVersion = "3.1.3.8174";
}

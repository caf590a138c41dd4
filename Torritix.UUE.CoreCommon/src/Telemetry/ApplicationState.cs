/*
 * Completion state strings; two of the values contain a space, so compare against these constants
 * rather than identifier-style names.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Telemetry
{
    [ExcludeFromCodeCoverage]
    public class ApplicationState
    {
        public const string Complete = "Complete";
        public const string PartiallyComplete = "Partially Complete";
        public const string Failed = "Failed";
        public const string NotStarted = "Not Started";

    }
}

using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Exceptions;

/// <summary>An analytics method got no samples of a datatype it depends on.</summary>
public class InsufficientAnalyticsDependenciesException : DtpException
{
    public InsufficientAnalyticsDependenciesException(string dependencyName)
        : base($"Insufficient samples of {dependencyName} to run the analytics method")
    {
    }
}

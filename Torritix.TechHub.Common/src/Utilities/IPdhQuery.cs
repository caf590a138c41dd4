using Torritix.TechHub.Common.Utilities.Logging;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Performance;

namespace Torritix.TechHub.Common.Utilities;

/// <summary>Class to access pdh value. It is used to read any counter in windows using interop service.</summary>
/// <remarks>For more information, please refer this <see href="https://learn.microsoft.com/en-us/windows/win32/perfctrs/about-performance-counters">link</see>.</remarks>
public interface IPdhQuery : IDisposable
{
    /// <summary>Function to get performance counter instances of the object.</summary>
    /// <param name="categoryName">Performance counter category name.</param>
    /// <returns>Returns a list of system supported instance.</returns>
    public string[] GetInstanceNames(string categoryName);

    /// <summary>Create a COUNTER Handle and register it with a PdhQUERY_DATA handle using the specified COUNTER path for description, display etc.</summary>
    /// <param name="category">Perf Counter object.</param>
    /// <param name="counterName">Perf Counter value.</param>
    /// <param name="instName">Performance counter for multiple hardwares. </param>
    /// <returns>Return new instance of IPdhCounter.</returns>
    public IPdhCounter CreateCounter(string category, string counterName, string instName);

    /// <summary>Collect current raw value for all counters that have been added to this query using CommitHandle Object.</summary>
    public void CollectData();
}

namespace Torritix.TechHub.Common.Utilities;

/// <summary>PerfCounter Counter class to hold the query handle of Counter. It is created by PerfCounter class.</summary>
public interface IPdhCounter : IDisposable
{
    /// <summary>
    /// Returns the current type-converted value associated with this COUNTER Handle.
    /// </summary>
    /// <typeparam name="T">The type of the value expected.</typeparam>
    /// <returns>Returns the type-converted value including wether the value could be converted.</returns>
    public T ReadValue<T>() where T : struct;
}

using Pdh = Windows.Win32.PInvoke;
using Windows.Win32.System.Performance;

namespace Torritix.TechHub.Common.Utilities;

/// <summary>A PDH query (pdh.dll): counters added to it are sampled together by <see cref="CollectData"/>.</summary>
public sealed class PdhQuery : IPdhQuery
{
    private const uint PdhMoreData = 0x800007D2;
    private const uint PerfDetailWizard = 400;

    private nint _handle;

    private PdhQuery(nint handle) => _handle = handle;

    /// <summary>Opens a query on the live performance data.</summary>
    public static IPdhQuery OpenQuery()
    {
        Check(Pdh.PdhOpenQuery(null, 0, out var handle), "PdhOpenQuery");
        return new PdhQuery(handle);
    }

    public string[] GetInstanceNames(string categoryName)
    {
        uint counters = 0, instances = 0;
        var status = Pdh.PdhEnumObjectItems(null, null, categoryName, null, ref counters, null, ref instances, PerfDetailWizard, 0);
        if (status != PdhMoreData)
        {
            Check(status, "PdhEnumObjectItems");
        }

        var counterList = new char[counters];
        var instanceList = new char[instances];
        Check(Pdh.PdhEnumObjectItems(null, null, categoryName, counterList, ref counters, instanceList, ref instances, PerfDetailWizard, 0), "PdhEnumObjectItems");
        return new string(instanceList).Split('\0', StringSplitOptions.RemoveEmptyEntries);
    }

    public IPdhCounter CreateCounter(string category, string counterName, string instName)
    {
        var path = string.IsNullOrEmpty(instName) ? $@"\{category}\{counterName}" : $@"\{category}({instName})\{counterName}";
        Check(Pdh.PdhAddEnglishCounter(_handle, path, 0, out var counter), $"PdhAddEnglishCounter({path})");
        return new PdhCounter(counter);
    }

    public void CollectData() => Check(Pdh.PdhCollectQueryData(_handle), "PdhCollectQueryData");

    public void Dispose()
    {
        if (_handle != 0)
        {
            Pdh.PdhCloseQuery(_handle);
            _handle = 0;
        }
    }

    internal static void Check(uint status, string call)
    {
        if (status != 0)
        {
            throw new System.ComponentModel.Win32Exception((int)status, $"{call} failed: 0x{status:x8}");
        }
    }
}

/// <summary>A counter of a <see cref="PdhQuery"/>: its value as of the query's last sample.</summary>
public sealed class PdhCounter : IPdhCounter
{
    private const uint PdhFmtDouble = 0x200;
    private const uint PdhFmtNoCap100 = 0x8000;

    private nint _handle;

    internal PdhCounter(nint handle) => _handle = handle;

    public T ReadValue<T>() where T : struct
    {
        PdhQuery.Check(Pdh.PdhGetFormattedCounterValue(_handle, PdhFmtDouble | PdhFmtNoCap100, out _, out var value), "PdhGetFormattedCounterValue");
        if (value.CStatus != 0)
        {
            throw new InvalidValueException(value.CStatus);
        }

        return (T)Convert.ChangeType(value.doubleValue, typeof(T));
    }

    /// <summary>The counter has no valid value for this sample (PDH_CSTATUS_*), e.g. a rate counter sampled once.</summary>
    public sealed class InvalidValueException(uint status)
        : System.ComponentModel.Win32Exception((int)status, $"the counter value is not valid: 0x{status:x8}");

    public void Dispose()
    {
        if (_handle != 0)
        {
            Pdh.PdhRemoveCounter(_handle);
            _handle = 0;
        }
    }
}

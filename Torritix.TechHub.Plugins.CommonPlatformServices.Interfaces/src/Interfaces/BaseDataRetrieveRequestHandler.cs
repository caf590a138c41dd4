using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// The callers a request handler may read its device through.
/// </summary>
public interface IDataRetrieverMethodsSet
{
    IA3Caller WmiCaller { get; }
    IA3Caller SwSmiCaller { get; }
    IA3Caller BiosIntfCaller { get; }
    IEcRamAccess EcRamAccessor { get; }
    IOsApiCaller OsApiCaller { get; }
    IMmioCaller EcMmioCaller { get; }
}

public class DataRetrieverMethodsSet : IDataRetrieverMethodsSet
{
    public IA3Caller WmiCaller { get; set; }
    public IA3Caller SwSmiCaller { get; set; }
    public IA3Caller BiosIntfCaller { get; set; }
    public IEcRamAccess EcRamAccessor { get; set; }
    public IOsApiCaller OsApiCaller { get; set; }
    public IMmioCaller EcMmioCaller { get; set; }
}

/// <summary>
/// Reads the instances of one kind of device through one <see cref="SupportedDataRetrievalInterface"/>.
/// </summary>
public abstract class BaseDataRetrieveRequestHandler(IDataRetrieverMethodsSet methodSets, IDtpLog log,
    SupportedDataRetrievalInterface retrievalInterface)
{
    protected IDataRetrieverMethodsSet MethodSets { get; } = methodSets;
    protected IDtpLog Log { get; } = log;

    public SupportedDataRetrievalInterface RetrievalInterface { get; } = retrievalInterface;

    /// <summary>Whether the device can be reached through this handler's interface.</summary>
    public abstract bool IsSupported();

    /// <summary>The device instances read through this handler's interface.</summary>
    public abstract IEnumerable<object> RetrieveInstances();
}


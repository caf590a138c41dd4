// Stands in for 047's device readers: the A3 (WMI/SW-SMI/BIOS-intf), EC MMIO and EC RAM request handlers
// that decode batteries, fans, thermals, PAID, adaptor, charger, SEEPROM, LCD, BIOS log and misc data from the
// platform firmware. Each is supported only where its caller reaches the device; here none does, so none yields one.
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

public abstract class A3RequestHandler(IDataRetrieverMethodsSet methodSets, IA3Caller caller, IDtpLog log,
    SupportedDataRetrievalInterface retrievalInterface) : BaseDataRetrieveRequestHandler(methodSets, log, retrievalInterface)
{
    public override bool IsSupported() => caller?.IsPresent == true;

    public override IEnumerable<object> RetrieveInstances() => [];
}

public class A3BatteryRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3ChargerRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3FanRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3ThermalRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3PaidRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3AdaptorRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3SEepromRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3LcdRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3BiosLogRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);
public class A3MiscRequestHandler(IDataRetrieverMethodsSet m, IA3Caller c, IDtpLog l, SupportedDataRetrievalInterface i) : A3RequestHandler(m, c, l, i);

public abstract class EcMmioRequestHandler(IDataRetrieverMethodsSet methodSets, IMmioCaller caller, IDtpLog log)
    : BaseDataRetrieveRequestHandler(methodSets, log, SupportedDataRetrievalInterface.EcMmio)
{
    public override bool IsSupported() => caller?.IsEcMmioWmiInstancePresent == true;

    public override IEnumerable<object> RetrieveInstances() => [];
}

public class ECMmioBatteryRequestHandler(IDataRetrieverMethodsSet m, IDtpLog l) : EcMmioRequestHandler(m, m.EcMmioCaller, l);
public class ECMmioFanRequestHandler(IDataRetrieverMethodsSet m, IDtpLog l) : EcMmioRequestHandler(m, m.EcMmioCaller, l);
public class ECMmioThermalRequestHandler(IDataRetrieverMethodsSet m, IDtpLog l) : EcMmioRequestHandler(m, m.EcMmioCaller, l);
public class EcMmioBiosLogRequestHandler(IDataRetrieverMethodsSet m, IMmioCaller c, IDtpLog l, SupportedDataRetrievalInterface i) : EcMmioRequestHandler(m, c, l);

public abstract class EcRamAccessRequestHandler(IDataRetrieverMethodsSet methodSets, IDtpLog log)
    : BaseDataRetrieveRequestHandler(methodSets, log, SupportedDataRetrievalInterface.EcMmio)
{
    public override bool IsSupported() => MethodSets.EcRamAccessor?.IsAvailable == true;

    public override IEnumerable<object> RetrieveInstances() => [];
}

public class ECRamAccessBatteryRequestHandler(IDataRetrieverMethodsSet m, IDtpLog l) : EcRamAccessRequestHandler(m, l);
public class ECRamAccessFanRequestHandler(IDataRetrieverMethodsSet m, IDtpLog l) : EcRamAccessRequestHandler(m, l);
public class ECRamAccessThermalRequestHandler(IDataRetrieverMethodsSet m, IDtpLog l) : EcRamAccessRequestHandler(m, l);

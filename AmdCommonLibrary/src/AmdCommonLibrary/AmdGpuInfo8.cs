namespace AmdCommonLibrary;

/// <summary>
/// Reports one discrete GPU found through ADL at Overdrive level 8: its identity from the ADL adapter entry.
/// </summary>
internal sealed class AmdGpuInfo8 : GpuInfo
{
    public AmdGpuInfo8(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log)
    {
        this.Name = adapter.adapterName;
        this.Manufacturer = "AMD";
        this.BusNumber = adapter.busNumber;
    }
}

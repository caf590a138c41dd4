// Stands in for the firmware services behind 047: the EC MMIO BIOS log reader, the probe of which retrieval
// interfaces the BIOS answers on, and the BIOS admin password check over DACI. No such firmware here.
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

public class EcMmioBiosLog(IMmioCaller caller, IDtpLog log)
{
    public List<IBiosLogInstance> EnumerateBiosLogByType(BiosLogType type) => [];
}

public class SupportedInterfaceHelper(IA3Caller swSmiCaller, IDtpLog log)
{
    public bool IsSupported(SupportedDataRetrievalInterface retrievalInterface) => swSmiCaller?.IsPresent == true;
}

public class PasswordManager
{
    public bool IsAdminPassworSet(object wmiDesc) => false;

    public int VerifyAdminPassword(object wmiDesc, string password) => 0;
}

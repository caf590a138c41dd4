/*
 * Reads 32- and 64-bit CPU MMIO values at an offset through a native invoker created once per
 * instance. Each read passes its value and status variables by reference, treats only return code
 * 0 as success, and otherwise throws a DtpException naming the method, the hex offset and the
 * reported status, prefixed with a processor description when the calling thread has set one.
 */
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using System.Threading;
using Communication = Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces.DbUtilApiInvoker;
using CpsIfaces = Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;

public class CpuMmioCaller : CpsIfaces.ICpuMmioCaller
{
    #region Implementation of Interface ICpuMmioCaller

    /// <param name="log">Torritix DCF Logger</param>
    public CpuMmioCaller(IDtpLog log)
    {
        this._nativeInvoker = new Communication(log);
    }

    /// <summary>
    /// Any nonzero return code, negative or positive, makes both read methods throw.
    /// </summary>
    private bool DbulSuccess(int returnValue) => returnValue == 0;

    /// <summary>
    /// Looks up the current thread's "ProcessorDescription" named data slot on each access; a
    /// string there yields "on &lt;description&gt;: ", anything else yields an empty prefix.
    /// </summary>
    private string _exceptionTitle => Thread.GetData(Thread.GetNamedDataSlot("ProcessorDescription")) is string processorDescription
        ? $"on {processorDescription}: "
        : "";

    public int ReadCpuMmio32(int offset)
    {
        int value = 0;
        CpsIfaces.DBUL_STATUS status = CpsIfaces.DBUL_STATUS.DBUL_STATUS_OK;
        int returnCode = this._nativeInvoker.ReadCpuMmio32(offset, ref value, ref status);
        if (!this.DbulSuccess(returnCode))
        {
            // X04 pads the hex offset to at least four digits, so offset 26 shows as "001Ah".
            string message = $"{this._exceptionTitle}CommonPlatformServices:{nameof(CpsIfaces.DbUtilApiInvoker)}.{nameof(this.ReadCpuMmio32)}(address: {offset:X04}h) returned a bad status: {status}";
            throw new DtpException(message);
        }

        return value;
    }

    public long ReadCpuMmio64(int offset)
    {
        long value = 0L;
        CpsIfaces.DBUL_STATUS status = CpsIfaces.DBUL_STATUS.DBUL_STATUS_OK;
        int returnCode = this._nativeInvoker.ReadCpuMmio64(offset, ref value, ref status);
        if (!this.DbulSuccess(returnCode))
        {
            string message = $"{this._exceptionTitle}CommonPlatformServices:{nameof(CpsIfaces.DbUtilApiInvoker)}.{nameof(this.ReadCpuMmio64)}(address: {offset:X04}h) returned a bad status: {status}";
            throw new DtpException(message);
        }

        return value;
    }

    #endregion

    #region Fields

    private readonly Communication _nativeInvoker;

    #endregion
}

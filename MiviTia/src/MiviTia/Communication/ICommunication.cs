using System;

namespace MiviTia.Communication
{
    /// <summary>
    /// The transports CommunicationFactory can build; the name picks
    /// MiviTia.Communication.&lt;Name&gt;.&lt;Name&gt;Communication.
    /// </summary>
    public enum CommunicationType
    {
        Shell
    }

    /// <summary>
    /// One connection to the driver's shell API; ids are the driver's.
    /// </summary>
    public interface ICommunication
    {
        bool WavesFX_Initialize(string strConenction, Int32 nIgnore = 0, string szPath = "");
        bool WavesFX_Uninitialize();
        bool WavesFX_RegisterChangeNotification(Action<UInt32, double, IntPtr> fnToCall, object userData);
        bool WavesFX_GetParameter(UInt32 nParameter, out double pdValue);
        bool WavesFX_SetParameter(UInt32 nParameter, double pdValue);
        bool WavesFX_VendorSpecific(UInt32 nVendor, UInt32 nCommand, IntPtr pData, UInt32 nDataSize);
        bool WavesFX_SetChunk(UInt32 nParameter, IntPtr pBuffer, UInt64 nSize);
        bool WavesFX_GetChunk(UInt32 nParameter, IntPtr pBuffer, ref UInt64 nSize);
    }

    public interface ICommunicationFactory
    {
        ICommunication Create(CommunicationType method, params object[] paramArray);
    }

    /// <summary>
    /// A controller builds its own communication object.
    /// </summary>
    public interface ICommunicationBuilder
    {
        ICommunication Prepare();
    }
}

using System;
using System.Collections.Generic;

namespace MiviTia.Controller
{
    /// <summary>
    /// Raised with the app parameter id and its new value (or the chunk read for it).
    /// </summary>
    public delegate void ChangeNotificationCallback(object parameter, object value);

    /// <summary>
    /// Raised with the app meter id and the meter's values.
    /// </summary>
    public delegate void MeterNotificationCallback(object meterValueType, object value);

    /// <summary>
    /// A vendor controller as ControllerFactory hands it out; ids are the app's own.
    /// </summary>
    public interface IController
    {
        event ChangeNotificationCallback ValueChangeCallback;
        event MeterNotificationCallback MeterChangeCallback;

        bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "");
        bool Uninitialize();
        bool GetParameter(uint nParameter, out double pdValue);
        bool SetParameter(uint nParameter, double pdValue);
        bool GetChunk(uint nChunk, IntPtr pBuffer, ref ulong nSize);
        bool SetChunk(uint nChunk, IntPtr pBuffer, ulong nSize);
        bool RegisterMeters(List<object> listMeterValueType);
        Version GetMAVersion();
    }

    public interface IControllerFactory
    {
        IController Create(string method, params object[] paramArray);
    }
}

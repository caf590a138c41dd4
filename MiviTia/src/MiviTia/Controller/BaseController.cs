/*
 * Wraps a communication object that talks to the native audio driver, translating
 * application-level parameter, chunk and meter ids into API ids by name before each call and
 * reporting driver-side changes back through two events. A subclass supplies the communication
 * object by overriding Prepare, which the constructor calls, and fills the lookup maps with the
 * Build*Map helpers before any lookup method runs. Parameter changes arrive through a static
 * native callback that recovers the controller instance from the user data passed in
 * RegisterCallback. For meters, RegisterMeters pins one float buffer per meter for the driver to
 * write into, and a MetersProcessWrapper raises updates that are read from those buffers and
 * forwarded. Native SEH faults caught around driver calls are rethrown as QuavaviaAudioException.
 */
using MiviTia.Communication;
using MiviTia.Communication.Shell;
using QuavaviaAudioCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;

namespace MiviTia.Controller
{
    /// <summary>
    /// Base for controller variants: subclasses supply the communication object via Prepare and the
    /// app-id maps via the Build*Map helpers and the Convert* overrides. Every call to the driver
    /// turns a native SEH fault into a QuavaviaAudioException.
    /// </summary>
    internal abstract class BaseController : IController, ICommunicationBuilder
    {
        /// <summary>
        /// Raised with the app-level parameter id and the new value, only for parameters present in
        /// _map.
        /// </summary>
        public event ChangeNotificationCallback ValueChangeCallback;
        /// <summary>
        /// Raised with the client meter enum value and either one float (tracking status) or the
        /// four-float array (head position).
        /// </summary>
        public event MeterNotificationCallback MeterChangeCallback;

        /// <summary>
        /// Matched case-insensitively against installed service names by
        /// IsWavesSystemServiceInstalled.
        /// </summary>
        protected string WavesSystemServiceName => "WavesSysSvc";

        /// <summary>
        /// Holds a default-constructed struct until LoadMAConfigInfo copies back a successful chunk
        /// read, and keeps the default if that read fails.
        /// </summary>
        protected MAConfigDefinition.QuavaviaAudioConfigInfo MAConfigInfo { get; private set; }

        /// <summary>
        /// Virtual so a subclass can translate or filter values before they reach
        /// ValueChangeCallback subscribers.
        /// </summary>
        protected virtual void OnValueCallbackFromAPIToLayer(object parameter, object value) => ValueChangeCallback?.Invoke(parameter, value);

        /// <summary>
        /// Null when Prepare is not overridden, and every public driver call then returns false.
        /// </summary>
        protected ICommunication _comm;
        /// <summary>
        /// Keyed by the ToString names of app parameter ids, as built by BuildParamMap, and null
        /// until that helper runs.
        /// </summary>
        protected Dictionary<string, AlriNo.APIValueType> _map;
        protected Dictionary<string, AlriNo.ChunkValueType> _mapChunk;
        protected Dictionary<string, AlriNo.APIMeterValueType> _mapMeter;
        /// <summary>
        /// Reverse of _mapMeter: API meter type to the client enum value handed to
        /// MeterChangeCallback.
        /// </summary>
        protected Dictionary<AlriNo.APIMeterValueType, object> _mapAPIToClientMeterValueType;
        private bool IsCommunicatorAvailable => _comm != null;
        /// <summary>
        /// Float arrays the driver writes into, kept per API meter type, and not cleared by
        /// UnRegisterMeters.
        /// </summary>
        private Dictionary<AlriNo.APIMeterValueType, float[]> _metersShareData = new Dictionary<AlriNo.APIMeterValueType, float[]>();
        /// <summary>
        /// Pinning handles for the arrays in _metersShareData; the arrays cannot move while a
        /// handle is held, so the address given to the driver stays valid until UnRegisterMeters
        /// frees it.
        /// </summary>
        private Dictionary<AlriNo.APIMeterValueType, GCHandle> _metersUnManagedBuffers = new Dictionary<AlriNo.APIMeterValueType, GCHandle>();
        private MetersProcessWrapper _metersProcessWrapper = new MetersProcessWrapper();
        /// <summary>
        /// Maps GUI versions reported in the config chunk to product versions; a GUI version not
        /// listed sends GetMAVersion to the INF-file fallback.
        /// </summary>
        private IReadOnlyDictionary<MAConfigDefinition.GUIVersion, Version> MAVersionDictionary = new Dictionary<MAConfigDefinition.GUIVersion, Version>
        {
            { MAConfigDefinition.GUIVersion.MA71, new Version(7,1, 0, 0) },
            { MAConfigDefinition.GUIVersion.MA75, new Version(7,5, 0, 0) },
            { MAConfigDefinition.GUIVersion.MA80, new Version(8,0, 0, 0) },
            { MAConfigDefinition.GUIVersion.MA90, new Version(9,0, 0, 0) },
            { MAConfigDefinition.GUIVersion.MAA0, new Version(10,0, 0, 0) },
            { MAConfigDefinition.GUIVersion.MAA05, new Version(10,5, 0, 0) },
            { MAConfigDefinition.GUIVersion.MA110, new Version(11,0, 0, 0) },
            { MAConfigDefinition.GUIVersion.MA120, new Version(12,0, 0, 0) },
            { MAConfigDefinition.GUIVersion.MA130, new Version(13,0, 0, 0) },
        };
        /// <summary>
        /// Prepare runs here, before any subclass constructor body, so an override cannot rely on
        /// fields that the subclass constructor sets.
        /// </summary>
        public BaseController()
        {
            _comm = Prepare();
        }


        public virtual ICommunication Prepare()
        {
            return null;
        }
        /// <summary>
        /// Translates the app id to its name and checks the name against _map, so BuildParamMap
        /// must have run first or this throws on a null map.
        /// </summary>
        protected bool IsParameterSupported(uint type)
        {
            return _map.ContainsKey(ConvertToString(type));
        }

        protected bool IsChunkSupported(uint type)
        {
            return _mapChunk.ContainsKey(ConvertChunkToString(type));
        }

        protected bool IsMeterSupported(uint type)
        {
            return _mapMeter.ContainsKey(ConvertMeterToString(type));
        }

        protected virtual uint ConvertToAppValueType(AlriNo.APIValueType type)
        {
            return 0;
        }

        protected virtual string ConvertToString(uint type)
        {
            return "";
        }

        protected virtual string ConvertChunkToString(uint type)
        {
            return "";
        }

        protected virtual string ConvertMeterToString(uint type)
        {
            return "";
        }

        /// <summary>
        /// Round-trips the struct through unmanaged memory: the default value is marshalled in, the
        /// driver fills the buffer, and it is read back only when the call succeeds.
        /// </summary>
        private void LoadMAConfigInfo()
        {
            try
            {
                MAConfigInfo = new MAConfigDefinition.QuavaviaAudioConfigInfo();
                // The struct size goes in as the buffer capacity and may come back changed by the
                // driver through the ref argument.
                UInt64 uSize = (UInt64)Marshal.SizeOf<MAConfigDefinition.QuavaviaAudioConfigInfo>(MAConfigInfo);
                IntPtr pBuffer = Marshal.AllocHGlobal((int)uSize);
                Marshal.StructureToPtr<MAConfigDefinition.QuavaviaAudioConfigInfo>(MAConfigInfo, pBuffer, false);
                // Uses a raw chunk id straight on _comm, bypassing _mapChunk and IsChunkSupported.
                bool ret = _comm.WavesFX_GetChunk(19u, pBuffer, ref uSize);
                int nLength = (int)uSize;
                // A failed call or a zero returned size leaves MAConfigInfo at its
                // default-constructed value.
                if (ret && nLength > 0)
                {
                    MAConfigInfo = (MAConfigDefinition.QuavaviaAudioConfigInfo)Marshal.PtrToStructure(pBuffer, typeof(MAConfigDefinition.QuavaviaAudioConfigInfo));
                }
                Marshal.FreeHGlobal(pBuffer);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
        }

        public virtual bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            try
            {
                if (!IsCommunicatorAvailable) return false;

                return _comm.WavesFX_Initialize(strConnection, nFlags, strPath);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        /// <summary>
        /// Hands the driver this instance inside CallBackData so that the static
        /// WAVES_CALLBACK_PARAMETER_CHANGED can find the controller again from its user-data
        /// pointer.
        /// </summary>
        protected bool RegisterCallback()
        {
            try
            {
                if (!IsCommunicatorAvailable) return false;

                Communication.Unmanaged.WavesFXAPI.CallBackData objectData = new Communication.Unmanaged.WavesFXAPI.CallBackData()
                {
                    data = this
                };

                return _comm.WavesFX_RegisterChangeNotification(new Action<UInt32, double, IntPtr>(WAVES_CALLBACK_PARAMETER_CHANGED), objectData);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;

        }

        /// <summary>
        /// Meter polling is stopped and the pinned buffers released before the driver is
        /// uninitialized, so no update handler reaches _comm after shutdown.
        /// </summary>
        public virtual bool Uninitialize()
        {
            try
            {
                if (!IsCommunicatorAvailable) return false;

                UnRegisterMeters();

                return _comm.WavesFX_Uninitialize();
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        /// <summary>
        /// pdValue is set to 0.0 first, so it stays 0.0 on every false return, including
        /// unsupported ids and a missing communicator.
        /// </summary>
        public virtual bool GetParameter(uint nParameter, out double pdValue)
        {
            pdValue = 0.0;
            try
            {
                if (!IsCommunicatorAvailable || !IsParameterSupported(nParameter))
                {
                    return false;
                }

                // Two-step translation: app id to name via ConvertToString, then name to API value
                // type via _map, cast to the uint the driver expects.
                return _comm.WavesFX_GetParameter((uint)_map[ConvertToString(nParameter)], out pdValue);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        public virtual bool SetParameter(uint nParameter, double pdValue)
        {
            try
            {
                if (!IsCommunicatorAvailable || !IsParameterSupported(nParameter))
                {
                    return false;
                }

                return _comm.WavesFX_SetParameter((uint)_map[ConvertToString(nParameter)], pdValue);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        /// <summary>
        /// nSize carries the buffer capacity in and the size reported by the driver out; the chunk
        /// id goes through _mapChunk the same way parameter ids go through _map.
        /// </summary>
        public bool GetChunk(uint nChunk, IntPtr pBuffer, ref ulong nSize)
        {
            try
            {
                if (!IsCommunicatorAvailable || !IsChunkSupported(nChunk))
                {
                    return false;
                }

                return _comm.WavesFX_GetChunk((uint)_mapChunk[ConvertChunkToString(nChunk)], pBuffer, ref nSize);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        public bool GetRuntimeData_Value(uint Parameter, ref int Value)
        {
            throw new NotImplementedException();
        }

        public bool GetRuntimeData_Value(uint Parameter, StringBuilder buffer, uint nBufferSize)
        {
            throw new NotImplementedException();
        }

        public bool IsConnectionActive()
        {
            throw new NotImplementedException();
        }

        public bool Preset_GetActive(ref int nOutputMode, ref int nSoundMode)
        {
            throw new NotImplementedException();
        }

        public bool Preset_GetCount(ref uint nOutputModeCount, ref uint nSoundModeCount)
        {
            throw new NotImplementedException();
        }

        public bool Preset_GetName(StringBuilder buffer, uint nBufferSize, int nOutputMode, int nSoundMode, int nType)
        {
            throw new NotImplementedException();
        }

        public bool Preset_GetOutputName(StringBuilder buffer, uint nBufferSize, uint nOutputMode)
        {
            throw new NotImplementedException();
        }

        public bool Preset_GetType(int nOutputMode, int nSoundMode, ref uint nType)
        {
            throw new NotImplementedException();
        }

        public bool Preset_RegisterChangeNotification(Action<int, int, IntPtr> fnToCall, object userData)
        {
            throw new NotImplementedException();
        }

        public bool Preset_SetTypeEx(int nOutputMode, int nSoundMode, uint nTypesEnable, uint nTypesDisable)
        {
            throw new NotImplementedException();
        }

        public bool RegisterChangeNotification(Action<uint, double, IntPtr> fnToCall, object userData)
        {
            throw new NotImplementedException();
        }

        public bool SetChunk(uint nChunk, IntPtr pBuffer, ulong nSize)
        {
            try
            {
                if (!IsCommunicatorAvailable || !IsChunkSupported(nChunk))
                {
                    return false;
                }

                return _comm.WavesFX_SetChunk((uint)_mapChunk[ConvertChunkToString(nChunk)], pBuffer, nSize);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        /// <summary>
        /// Passes vendor and command ids through untranslated; RegisterMeters uses this to give the
        /// driver its pinned meter buffers.
        /// </summary>
        public bool VendorSpecific(uint nVendor, uint nCommand, IntPtr pData, uint nDataSize)
        {
            try
            {
                if (!IsCommunicatorAvailable) return false;

                return _comm.WavesFX_VendorSpecific(nVendor, nCommand, pData, nDataSize);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            return false;
        }

        /// <summary>
        /// Enum.ToObject accepts any uint, so values without a named member still produce an
        /// APIValueType.
        /// </summary>
        private static AlriNo.APIValueType GetAPIValueType(UInt32 nValue)
        {
            return (AlriNo.APIValueType)Enum.ToObject(typeof(AlriNo.APIValueType), nValue);
        }

        /// <summary>
        /// Entry point the driver calls on a parameter change; static, so the controller is
        /// recovered from pUserData rather than from this.
        /// </summary>
        private static void WAVES_CALLBACK_PARAMETER_CHANGED(UInt32 nFuture, Double dFuture, IntPtr pUserData)
        {
            try
            {
                AlriNo.APIValueType meterValueType = GetAPIValueType(nFuture);

                // An API value of zero is dropped without reading the user data.
                if (0 == meterValueType)
                {
                    return;
                }

                // Copies the CallBackData struct back out of unmanaged memory and unboxes its data
                // field to reach the registered controller.
                Object objCallBackData = Marshal.PtrToStructure(pUserData, typeof(Communication.Unmanaged.WavesFXAPI.CallBackData));
                if (objCallBackData.GetType() == typeof(Communication.Unmanaged.WavesFXAPI.CallBackData))
                {
                    if (((Communication.Unmanaged.WavesFXAPI.CallBackData)objCallBackData).data is BaseController objController)
                    {
                        // Converts the API id back to the app id, so only parameters known to this
                        // controller's _map are raised through ValueChangeCallback.
                        uint appValueType = objController.ConvertToAppValueType(meterValueType);
                        if (objController.IsParameterSupported(appValueType))
                        {
                            objController.OnValueCallbackFromAPIToLayer(appValueType, dFuture);
                        }
                    }
                }
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
        }

        /// <summary>
        /// Map keys are the ToString names of the app ids, so each app enum name must match a name
        /// known to QuavaviaAudioParamDictionary.
        /// </summary>
        protected void BuildParamMap<T>(List<T> listAppParams)
        {
            // Only the names matter; two ids with the same ToString text produce the same name in
            // the list passed to BuildMap.
            List<string> Params = new List<string>();
            foreach (T paramId in listAppParams)
            {
                Params.Add(paramId.ToString());
            }

            _map = QuavaviaAudioWavesFx.QuavaviaAudioParamDictionary.BuildMap(Params);
        }

        /// <summary>
        /// Same name-based scheme as BuildParamMap, filling _mapChunk for IsChunkSupported,
        /// GetChunk and SetChunk.
        /// </summary>
        protected void BuildChunkMap<T>(List<T> listAppChunks)
        {
            List<string> chunkIds = new List<string>();
            foreach (T chunkId in listAppChunks)
            {
                chunkIds.Add(chunkId.ToString());
            }

            _mapChunk = QuavaviaAudioWavesFx.QuavaviaAudioParamDictionary.BuildChunkMap(chunkIds);
        }

        /// <summary>
        /// Besides _mapMeter, builds the reverse map that MeterChangeCallback uses to report client
        /// enum values.
        /// </summary>
        protected void BuildMeterMap<T>(List<T> listAppMeters)
        {
            List<string> meterIds = new List<string>();
            foreach (T meterId in listAppMeters)
            {
                meterIds.Add(meterId.ToString());
            }

            _mapMeter = QuavaviaAudioWavesFx.QuavaviaAudioParamDictionary.BuildMeterMap(meterIds);

            _mapAPIToClientMeterValueType = BuildAPItoClientMeterValueTypeMap<T>(_mapMeter);
        }

        /// <summary>
        /// Parses each API meter type's name as a member of T, so every mapped meter needs a member
        /// of T with the same name or Enum.Parse throws.
        /// </summary>
        private Dictionary<AlriNo.APIMeterValueType, object> BuildAPItoClientMeterValueTypeMap<T>(Dictionary<string, AlriNo.APIMeterValueType> apiValueTypeMap)
        {
            Dictionary<AlriNo.APIMeterValueType, object> apiToClientValueTypeMapRet = new Dictionary<AlriNo.APIMeterValueType, object>();
            foreach (AlriNo.APIMeterValueType type in apiValueTypeMap.Values)
            {
                apiToClientValueTypeMapRet[type] = Enum.Parse(typeof(T), type.ToString());
            }
            return apiToClientValueTypeMapRet;
        }
        /// <summary>
        /// Each element must convert to uint via Convert.ToUInt32 and have a ToString name present
        /// in _mapMeter; the first one that fails throws and stops the loop.
        /// </summary>
        public virtual bool RegisterMeters(List<object> listMeterValueType)
        {
            foreach (object meterValueType in listMeterValueType)
            {
                if (!IsMeterSupported(Convert.ToUInt32(meterValueType)))
                {
                    throw new QuavaviaAudioException(meterValueType.ToString() + " is not supported", QuavaviaAudioErrorCode.ValueNotSupported);
                }

                var v = _mapMeter[meterValueType.ToString()];
                // Buffer length comes from MeterValuesLength, so a supported meter missing from
                // that table throws KeyNotFoundException here.
                int nBufferLength = MeterValuesLength[v];
                float[] floatBuffer = new float[nBufferLength];
                _metersShareData[v] = floatBuffer;
                // Pinned because the driver writes into the array through a raw address; if an
                // exception is thrown later in the loop, handles already allocated stay in
                // _metersUnManagedBuffers until UnRegisterMeters frees them.
                var _hBuffer = GCHandle.Alloc(floatBuffer, GCHandleType.Pinned);
                _metersUnManagedBuffers[v] = _hBuffer;
                IntPtr ptrBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(floatBuffer, 0);
                // Byte size is four per float: the head-position meter with 4 floats gives 16
                // bytes, the surround meter with 8 gives 32.
                uint uBufferBytesLength = (uint)(4 * floatBuffer.Length);
                if (VendorSpecific(2u, Convert.ToUInt32(v), ptrBuffer, uBufferBytesLength))
                {
                    // Only a meter the driver accepted is added to the polling wrapper; a rejected
                    // one throws instead.
                    _metersProcessWrapper.Add(v, 30, true);
                }
                else
                {
                    throw new QuavaviaAudioException(meterValueType.ToString() + " is not supported", QuavaviaAudioErrorCode.ValueNotSupported);
                }

            }
            // The update handler is subscribed after every meter in the list has been registered.
            _metersProcessWrapper.UpdateMeterValues += MetersProcess_UpdateMeterValues;
            return true;
        }

        /// <summary>
        /// Stops all meter processing before releasing the pins, so no update reads or is written
        /// into an unpinned buffer; the float arrays themselves remain in _metersShareData.
        /// </summary>
        protected void UnRegisterMeters()
        {
            _metersProcessWrapper.StartOrStopAllMetersProcess(false);
            _metersProcessWrapper.UpdateMeterValues -= MetersProcess_UpdateMeterValues;
            if (_metersUnManagedBuffers != null)
            {
                foreach (var item in _metersUnManagedBuffers)
                {
                    item.Value.Free();
                }
                _metersUnManagedBuffers.Clear();
            }
        }


        /// <summary>
        /// Throws KeyNotFoundException for a meter type that RegisterMeters never allocated.
        /// </summary>
        protected float[] GetMeterShareData(AlriNo.APIMeterValueType meterType)
        {
            return _metersShareData[meterType];
        }

        /// <summary>
        /// Dispatches wrapper updates by meter type; only the tracking-status and head-position
        /// meters are forwarded, so other registered meters produce no event.
        /// </summary>
        private void MetersProcess_UpdateMeterValues(object meterValueTypeObject)
        {
            try
            {
                AlriNo.APIMeterValueType meterValueType = (AlriNo.APIMeterValueType)meterValueTypeObject;

                if (meterValueType == AlriNo.APIMeterValueType.Meter_NX_TrackingStatus)
                {
                    UpdateTrackingStatusMeter(meterValueType);
                }else if (meterValueType == AlriNo.APIMeterValueType.Meter_NX_MainHeadPosition)
                {
                    Update3DHeadMeter(meterValueType);
                }
            }
            catch (Exception exception)
            {
                // Any failure, including QuavaviaAudioException from HandleSEHException, is
                // rewrapped with UndefinedError and the original error code is lost.
                throw new QuavaviaAudioException(exception.Message, QuavaviaAudioErrorCode.UndefinedError);
            }
        }

        private void UpdateTrackingStatusMeter(AlriNo.APIMeterValueType meterValueType)
        {
            // Reads a raw API parameter id through GetParameterInternal; any nonzero value counts
            // as tracking, and a failed read gives 0.0, so no event.
            bool bIsTracking = Convert.ToBoolean(GetParameterInternal(154u));

            if (bIsTracking)
            {
                float[] meterValue = GetMeterShareData(meterValueType);
                if (meterValue != null && 1 == meterValue.Length)
                {
                    MeterChangeCallback?.Invoke(_mapAPIToClientMeterValueType[meterValueType], meterValue[0]);
                }
            }
        }
        /// <summary>
        /// Forwards the head-position meter only while a raw API flag parameter reads nonzero and
        /// the buffer holds exactly four floats.
        /// </summary>
        private void Update3DHeadMeter(AlriNo.APIMeterValueType meterValueType)
        {
            bool bHeadTrackingEnable = Convert.ToBoolean(GetParameterInternal(148u));

            if (bHeadTrackingEnable)
            {
                float[] meterValue = GetMeterShareData(meterValueType);
                if (meterValue != null && 4 == meterValue.Length)
                {
                    // A buffer of all -1 values, such as {-1,-1,-1,-1}, is treated as undefined
                    // and skipped; {-1,0,-1,-1} is forwarded.
                    if (!IsUndefinedValue(meterValue))
                    {
                        MeterChangeCallback?.Invoke(_mapAPIToClientMeterValueType[meterValueType], meterValue);
                    }
                }
            }
        }


        /// <summary>
        /// Float counts per meter type, used to size the pinned buffers; only these three meter
        /// types can be registered.
        /// </summary>
        private static IReadOnlyDictionary<AlriNo.APIMeterValueType, int> MeterValuesLength = new Dictionary<AlriNo.APIMeterValueType, int>
        {
            {AlriNo.APIMeterValueType.Meter_NX_MainHeadPosition, 4},
            {AlriNo.APIMeterValueType.Meter_NX_TrackingStatus, 1},
            {AlriNo.APIMeterValueType.Meter_NX_Surround, 8},

        };

        /// <summary>
        /// Unlike GetParameter, sends the id to the driver untranslated, and returns 0.0 both when
        /// there is no communicator and when the call fails.
        /// </summary>
        private double GetParameterInternal(uint nParameter)
        {
            bool ret = false;
            double dValue = 0.0;
            try
            {
                if (!IsCommunicatorAvailable)
                {
                    return dValue;
                }
                ret = _comm.WavesFX_GetParameter(nParameter, out dValue);
            }
            catch (SEHException)
            {
                HandleSEHException();
            }
            if (!ret)
            {
                return 0.0;
            }
            return dValue;
        }
        /// <summary>
        /// Returns true only when every element equals -1.0; an empty array also returns true,
        /// since both counts are zero.
        /// </summary>
        private Boolean IsUndefinedValue(Single[] values)
        {
            int UndefinedCount = 0;
            foreach (Single value in values)
            {
                if (-1.0 == value)
                    UndefinedCount++;
            }
            return values.Length == UndefinedCount;
        }

        /// <summary>
        /// Scans all installed Windows services for a case-insensitive name match.
        /// </summary>
        protected bool IsWavesSystemServiceInstalled()
        {
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals(WavesSystemServiceName, StringComparison.OrdinalIgnoreCase));
            return service != null;
        }

        /// <summary>
        /// Supported only when every bit set in platfromMAOptions is also set in the registry
        /// value: mask 0x6 with options 0x7 gives 0x6 and passes, with options 0x5 gives 0x4 and
        /// fails.
        /// </summary>
        protected bool IsSupportedPlatform(long platfromMAOptions)
        {
            bool isSupported = false;
            using (var localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Waves Audio\\QuavaviaAudio\\General"))
            {
                if (localKey != null)
                {
                    var maOptionsValue = localKey.GetValue("QuavaviaAudioOptionsEx");
                    if (maOptionsValue != null)
                    {
                        long maOptions = 0;
                        // An unparseable registry value leaves maOptions at 0, so only a zero mask
                        // then counts as supported; a missing key or value returns false.
                        long.TryParse(maOptionsValue.ToString(), out maOptions);
                        isSupported = platfromMAOptions == (maOptions & platfromMAOptions);
                    }
                }
            }
            return isSupported;
        }

        /// <summary>
        /// Never returns: reads the record of the native exception being handled and always throws,
        /// so callers' trailing return false runs only on a normal failure.
        /// </summary>
        private static void HandleSEHException()
        {
            var exPointers = Marshal.GetExceptionPointers();
            var pointers = (Communication.Unmanaged.NativeMethods.EXCEPTION_POINTERS)Marshal.PtrToStructure(exPointers, typeof(Communication.Unmanaged.NativeMethods.EXCEPTION_POINTERS));
            var record = (Communication.Unmanaged.NativeMethods.EXCEPTION_RECORD)Marshal.PtrToStructure(pointers.pExceptionRecord, typeof(Communication.Unmanaged.NativeMethods.EXCEPTION_RECORD));

            // The exception code is passed to Win32Exception to get a system message, and the
            // numeric code is appended to the text.
            throw new QuavaviaAudioException(new Win32Exception((int)record.ExceptionCode).Message + " , error code = " + record.ExceptionCode.ToString(), QuavaviaAudioErrorCode.RPCFailure);
        }

        /// <summary>
        /// Needs a communicator; otherwise it throws RPCFailure rather than returning a default
        /// version.
        /// </summary>
        public Version GetMAVersion()
        {
            if (!IsCommunicatorAvailable)
            {
                throw new QuavaviaAudioException("No Connection To Service", QuavaviaAudioErrorCode.RPCFailure);
            }
            // Refreshes MAConfigInfo from the driver on every call before the GUI version is
            // derived from it.
            LoadMAConfigInfo();
            var guiVersion = MAConfigDefinition.GetGUIVersion(MAConfigInfo);
            if (!MAVersionDictionary.ContainsKey(guiVersion))
            {
                return GetMAVersionFromINF();
            }
            return MAVersionDictionary[guiVersion];
        }

        /// <summary>
        /// Fallback that reads a directory path from the registry and takes the major version from
        /// the first digit run in an .inf file name.
        /// </summary>
        public Version GetMAVersionFromINF()
        {
            try
            {
                using (var driversKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Waves Audio\\QuavaviaAudio\\Settings"))
                {
                    if (driversKey == null)
                    {
                        return new Version();
                    }

                    // A key without DirPath makes dirPath null, and the resulting exception is
                    // turned into the catch-all error below.
                    var dirPath = driversKey.GetValue("DirPath");
                    if (!Directory.Exists(dirPath.ToString()))
                    {
                        return new Version();
                    }

                    // Files are tried in enumeration order and the first name yielding a number
                    // wins: a file named x12abc.inf gives 12.0.0.0.
                    var filesInfo = Directory.EnumerateFiles(dirPath.ToString(), "*.inf");
                    foreach (var file in filesInfo)
                    {
                        string fileName = Path.GetFileName(file);
                        int value = 0;
                        // Names with no digits, or with a digit run too large for Int32, fail to
                        // parse and the loop moves to the next file.
                        if (Int32.TryParse(Regex.Match(fileName, @"\d+").Value, out value))
                        {
                            return new Version(value, 0, 0, 0);
                        }
                    }
                }
            }
            catch
            {
                // Any exception inside the try, including registry or directory access errors,
                // becomes "MA Version Not Exist".
                throw new QuavaviaAudioException("MA Version Not Exist", QuavaviaAudioErrorCode.UndefinedError);
            }
            // No matching .inf file gives Version(), which is 0.0.
            return new Version();
        }
    }
}

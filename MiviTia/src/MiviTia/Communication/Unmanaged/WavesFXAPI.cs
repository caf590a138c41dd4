using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace MiviTia.Communication.Unmanaged
{
    /// <summary>
    /// Static gateway to one native control library: a single module handle and one delegate cache
    /// are shared by every caller in the process, so only one library can be loaded at a time.
    /// </summary>
    public static class WavesFXAPI
    {
        /// <summary>
        /// Every export is called with the C calling convention; a delegate declared with another
        /// convention would unbalance the stack on return.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr WavesFX_Initialize_Delegate(string szEffect = "", Int32 nIgnore = 0, string szPath = "");

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Uninitialize_Delegate(IntPtr wfx);

        /// <summary>
        /// Public so callers can build a matching callback; the native side calls it on a thread it
        /// picks, not on the UI thread.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WAVES_CALLBACK_PARAMETER_CHANGED_Delegate(UInt32 nFuture, double dFuture, IntPtr pUserData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_RegisterChangeNotification_Delegate(IntPtr wfx, UInt32 nFuture, WAVES_CALLBACK_PARAMETER_CHANGED_Delegate pCallbackFunc, IntPtr pUserData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WAVES_CALLBACK_PRESET_CHANGED_Delegate(Int32 nOutputMode, Int32 nSoundMode, IntPtr pUserData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_RegisterChangeNotification_Delegate(IntPtr wfx, WAVES_CALLBACK_PRESET_CHANGED_Delegate pCallbackFunc, IntPtr pUserData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_IsConnectionActive_Delegate(IntPtr wfx);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_GetActive_Delegate(IntPtr wfx, ref Int32 nOutputMode, ref Int32 nSoundMode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_GetRuntimeData_Value_Delegate(IntPtr wfx, UInt32 Parameter, ref Int32 Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_GetRuntimeData_Text_Delegate(IntPtr wfx, UInt32 Parameter, StringBuilder buffer, UInt32 nBufferSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_GetType_Delegate(IntPtr wfx, Int32 nOutputMode, Int32 nSoundMode, ref UInt32 nType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_GetName_Delegate(IntPtr wfx, StringBuilder buffer, UInt32 nBufferSize, Int32 nOutputMode, Int32 nSoundMode, Int32 nType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_GetOutputName_Delegate(IntPtr wfx, StringBuilder buffer, UInt32 nBufferSize, UInt32 nOutputMode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_GetCount_Delegate(IntPtr wfx, ref UInt32 nOutputModeCount, ref UInt32 nSoundModeCount);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_GetParameter_Delegate(IntPtr wfx, UInt32 nParameter,out double pdValue);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_SetParameter_Delegate(IntPtr wfx, UInt32 nParameter, double dValue);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_VendorSpecific_Delegate(IntPtr wfx, UInt32 nVendor, UInt32 nCommand, IntPtr pData, UInt32 nDataSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_SetChunk_Delegate(IntPtr wfx, UInt32 nParameter, IntPtr pBuffer, UInt64 nSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_GetChunk_Delegate(IntPtr wfx, UInt32 nParameter, IntPtr pBuffer, ref UInt64 nSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool WavesFX_Preset_SetTypeEx_Delegate(IntPtr wfx, Int32 nOutputMode, Int32 nSoundMode, UInt32 nTypesEnable, UInt32 nTypesDisable);

        /// <summary>
        /// Flag values are distinct powers of two, so they can be combined with bitwise OR, e.g.
        /// MODE_EXCLUSIVE | MODE_64BIT gives 0x5.
        /// </summary>
        public enum WavesFX_INT_MODE
        {
            MODE_EXCLUSIVE = 0x1,
            MODE_32BIT = 0x2,
            MODE_64BIT = 0x4,
            MODE_CREATESTREAM = 0x8,
        }

        /// <summary>
        /// Passed to the native side as its underlying integer, so the member order fixes the
        /// values: NORMAL is 0 and RE_REGISTER is 1.
        /// </summary>
        public enum WavesFX_INT_REGISTER
        {
            REGISTER_TYPE_NORMAL,
            REGISTER_TYPE_RE_REGISTER
        }
        /// We need to define struct that will hold the User Defined data pointer
        /// used in the WavesFX_RegisterChangeNotification and WavesFX_Preset_RegisterChangeNotification
        /// once the callback executes.
        public struct CallBackData
        {
            public object data;
        }

        /// <summary>
        /// Keyed by export name; it only stays valid for the module handle it was resolved from and
        /// is emptied by WavesFX_Uninitialize.
        /// </summary>
        private static Dictionary<string, Delegate> mProcPointers = new Dictionary<string, Delegate>();
        /// <summary>
        /// Zero means no library is loaded; nearly every API call checks this first and throws
        /// while it is zero.
        /// </summary>
        private static IntPtr pDll = IntPtr.Zero;
        /// <summary>
        /// These fields keep the managed callback delegates reachable; if only the native side held
        /// them, the garbage collector could reclaim them and a later callback would jump into
        /// freed memory.
        /// </summary>
        private static WAVES_CALLBACK_PARAMETER_CHANGED_Delegate mProc_Callback;
        private static WAVES_CALLBACK_PRESET_CHANGED_Delegate mProc_Callback_Preset;

        /// <summary>
        /// Connection string used by WavesFX_Initialize when the caller passes an empty string.
        /// </summary>
        public static string MAXXAUDIO_INITIALIZATION = "APORenderA";

        /// <summary>
        /// Loads the library from a file path. On failure it returns false and puts the Win32 error
        /// code in errorNumer, which only has meaning if LoadLibrary is declared with SetLastError.
        /// </summary>
        public static bool LoadDll(string path, out int errorNumer)
        {
            bool result = true;
            errorNumer = 0;

            // Replaces any earlier handle without freeing it, so the old module stays loaded and
            // its cached delegates still point into it.
            pDll = NativeMethods.LoadLibrary(path);
            if (pDll == IntPtr.Zero)
            {
                //Mark that we failed to load internal dll for proper error handling
                errorNumer = Marshal.GetLastWin32Error();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Loads by package-relative name via LoadPackagedLibrary, which only succeeds when the
        /// process runs with package identity; the flags argument must be zero.
        /// </summary>
        public static bool LoadPackagedDll(string path, out int errorNumer)
        {
            bool result = true;
            UInt32 dwFlags = 0;
            errorNumer = 0;

            pDll = NativeMethods.LoadPackagedLibrary(path, dwFlags);
            if (pDll == IntPtr.Zero)
            {
                //Mark that we failed to load internal dll for proper error handling
                errorNumer = Marshal.GetLastWin32Error();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Unloads the library and resets pDll and the delegate cache, so calls made after this
        /// fail the loaded check.
        /// </summary>
        public static void FreeDll()
        {
            NativeMethods.FreeLibrary(pDll);
            pDll = IntPtr.Zero;
            mProcPointers.Clear();
        }

        private static void IsDllLoadedException()
        {
            if (pDll == IntPtr.Zero)
            {
                throw new Exception("Unable to load dll.");
            }
        }

        private static void UnableToLoadProcedureException(string procedureName)
        {
            throw new Exception("Unable to load procedure " + procedureName);
        }

        /// <summary>
        /// Throws when the export is missing, so the null result after the else branch is never
        /// returned.
        /// </summary>
        private static Delegate GetProcedureAddress(string procedureName, Type delegateType)
        {
            Delegate result = null;

            IntPtr procPtr = NativeMethods.GetProcAddress(pDll, procedureName);
            if (procPtr != IntPtr.Zero)
            {
                result = Marshal.GetDelegateForFunctionPointer(procPtr, delegateType);
            }
            else
            {
                UnableToLoadProcedureException(procedureName);
            }

            return result;
        }

        /// <summary>
        /// Lazily resolves an export and caches it, so each name is looked up at most once per
        /// load.
        /// </summary>
        private static Delegate GetProcedureToCall(string procedureName, Type delegateType)
        {
            Delegate result = null;

            // A cached null counts as absent and triggers a fresh lookup.
            if (!mProcPointers.ContainsKey(procedureName) || mProcPointers[procedureName] == null)
            {
                result = GetProcedureAddress(procedureName, delegateType);
                mProcPointers[procedureName] = result;
            }
            else
            {
                result = mProcPointers[procedureName];
            }

            // A second check in case the cache held null; GetProcedureAddress already throws on a
            // missing export.
            if (result == null)
            {
                UnableToLoadProcedureException(procedureName);
            }

            return result;
        }

        #region APO API
        /// Initializes the WAVESFX object, the QuavaviaAudio APO initialization string will be used by default
        /// This parameter is no longer active
        /// This parameter is no longer active
        /// The function returns a handle to the WAVESFX object if the function succeeds.
        public static IntPtr WavesFX_Initialize(string strConenction, Int32 nIgnore = 0, string szPath = "")
        {
            IsDllLoadedException();
            IntPtr result = IntPtr.Zero;

            var procedure = (WavesFX_Initialize_Delegate)(GetProcedureToCall("WavesFX_Initialize", typeof(WavesFX_Initialize_Delegate)));

            // Only the empty string is replaced with the default; a null string is passed to the
            // native side unchanged.
            if (strConenction == "")
            {
                strConenction = MAXXAUDIO_INITIALIZATION;
            }

            result = procedure(strConenction, nIgnore, szPath);

            return result;
        }

        /// Register a function to be called each time APO settings is changed.
        /// The function returns true if defining listener succeeds
        public static bool WavesFX_RegisterChangeNotification(IntPtr wfx, Action<UInt32, double, IntPtr> fnToCall, object userData)
        {
            IsDllLoadedException();
            bool result = false;

            var procedure = (WavesFX_RegisterChangeNotification_Delegate)(GetProcedureToCall("WavesFX_RegisterChangeNotification", typeof(WavesFX_RegisterChangeNotification_Delegate)));

            // Stored in a static field so the delegate outlives this call; registering again
            // replaces it, and the earlier delegate becomes collectable even if the native side
            // still holds it.
            mProc_Callback = new WAVES_CALLBACK_PARAMETER_CHANGED_Delegate(fnToCall);
            IntPtr pUserData;
            // The user data is copied into unmanaged memory that is never freed here, so each
            // registration keeps its block. Marshal.SizeOf and StructureToPtr throw for types that
            // cannot be marshaled, such as plain reference objects or generic types.
            pUserData = Marshal.AllocHGlobal(Marshal.SizeOf(userData));
            Marshal.StructureToPtr(userData, pUserData, false);

            // Always registers as REGISTER_TYPE_NORMAL, the value 0.
            result = procedure(wfx, (UInt32)WavesFX_INT_REGISTER.REGISTER_TYPE_NORMAL, mProc_Callback, pUserData);

            return result;
        }

        public static bool WavesFX_Preset_RegisterChangeNotification(IntPtr wfx, Action<Int32, Int32, IntPtr> fnToCall, object userData)
        {
            IsDllLoadedException();
            bool result = false;

            var procedure = (WavesFX_Preset_RegisterChangeNotification_Delegate)(GetProcedureToCall("WavesFX_Preset_RegisterChangeNotification", typeof(WavesFX_Preset_RegisterChangeNotification_Delegate)));

            // Same lifetime rule as the parameter callback: the static field keeps the delegate
            // alive for as long as native code may call it.
            mProc_Callback_Preset = new WAVES_CALLBACK_PRESET_CHANGED_Delegate(fnToCall);
            IntPtr pUserData;
            pUserData = Marshal.AllocHGlobal(Marshal.SizeOf(userData));
            Marshal.StructureToPtr(userData, pUserData, false);

            result = procedure(wfx, mProc_Callback_Preset, pUserData);

            return result;
        }

        /// <summary>
        /// Unlike the other calls, this returns false instead of throwing when no library is
        /// loaded, so it can be used as a probe.
        /// </summary>
        public static bool WavesFX_IsConnectionActive(IntPtr wfx)
        {
            bool result = false;

            if (pDll != IntPtr.Zero)
            {
                var procedure = (WavesFX_IsConnectionActive_Delegate)(GetProcedureToCall("WavesFX_IsConnectionActive", typeof(WavesFX_IsConnectionActive_Delegate)));

                result = procedure(wfx);
            }

            return result;
        }

        public static bool WavesFX_Preset_GetActive(IntPtr wfx, ref Int32 nOutputMode, ref Int32 nSoundMode)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Preset_GetActive_Delegate)(GetProcedureToCall("WavesFX_Preset_GetActive", typeof(WavesFX_Preset_GetActive_Delegate)));

            return procedure(wfx, ref nOutputMode, ref nSoundMode);
        }

        public static bool WavesFX_GetRuntimeData_Value(IntPtr wfx, UInt32 Parameter, ref Int32 Value)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_GetRuntimeData_Value_Delegate)(GetProcedureToCall("WavesFX_GetRuntimeData_Value", typeof(WavesFX_GetRuntimeData_Value_Delegate)));

            return procedure(wfx, Parameter, ref Value);
        }

        /// <summary>
        /// Same public name as the integer overload, but it binds the separate text export. The
        /// buffer capacity should be at least nBufferSize characters.
        /// </summary>
        public static bool WavesFX_GetRuntimeData_Value(IntPtr wfx, UInt32 Parameter, StringBuilder buffer, UInt32 nBufferSize)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_GetRuntimeData_Text_Delegate)(GetProcedureToCall("WavesFX_GetRuntimeData_Text", typeof(WavesFX_GetRuntimeData_Text_Delegate)));

            return procedure(wfx, Parameter, buffer, nBufferSize);
        }

        /// Un-initializes a changer notification object.
        /// Handle of notificaiton object
        /// The function returns true if the function succeeds.
        public static bool WavesFX_Uninitialize(IntPtr wfx)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Uninitialize_Delegate)(GetProcedureToCall("WavesFX_Uninitialize", typeof(WavesFX_Uninitialize_Delegate)));

            bool result = procedure(wfx);

            // Clearing the cache makes the next call resolve the exports again against the handle
            // that is current at that time.
            mProcPointers.Clear();

            return result;
        }

        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// The output mode for which the category is requested.
        /// The sound mode for which the category is requested.
        /// A pointer to type variable that receives the desired value.
        /// The function returns true if this functions succeeds
        public static bool WavesFX_Preset_GetType(IntPtr wfx, Int32 nOutputMode, Int32 nSoundMode, ref UInt32 nType)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Preset_GetType_Delegate)(GetProcedureToCall("WavesFX_Preset_GetType", typeof(WavesFX_Preset_GetType_Delegate)));

            return procedure(wfx, nOutputMode, nSoundMode, ref nType);
        }

        public static bool WavesFX_Preset_GetName(IntPtr wfx, StringBuilder buffer, UInt32 nBufferSize, Int32 nOutputMode, Int32 nSoundMode, Int32 nType)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Preset_GetName_Delegate)(GetProcedureToCall("WavesFX_Preset_GetName", typeof(WavesFX_Preset_GetName_Delegate)));

            return procedure(wfx, buffer, nBufferSize, nOutputMode, nSoundMode, nType);
        }

        public static bool WavesFX_Preset_GetOutputName(IntPtr wfx, StringBuilder buffer, UInt32 nBufferSize, UInt32 nOutputMode)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Preset_GetOutputName_Delegate)(GetProcedureToCall("WavesFX_Preset_GetOutputName", typeof(WavesFX_Preset_GetOutputName_Delegate)));

            return procedure(wfx, buffer, nBufferSize, nOutputMode);
        }

        /// Returns the number of presets.
        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// A pointer to a 32-bit variable that receives the number of output modes supported by the QuavaviaAudio APO.
        /// A pointer to a 32-bit variable that receives the number of sound modes supported by the QuavaviaAudio APO.
        /// The function returns true if this functions succeeds
        public static bool WavesFX_Preset_GetCount(IntPtr wfx, ref UInt32 nOutputModeCount, ref UInt32 nSoundModeCount)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Preset_GetCount_Delegate)(GetProcedureToCall("WavesFX_Preset_GetCount", typeof(WavesFX_Preset_GetCount_Delegate)));

            return procedure(wfx, ref nOutputModeCount, ref nSoundModeCount);
        }

        /// Returns the value of parameter.
        /// handle of an WAVESFX object initialized using WavesFX_Initialize function. This parameter is required to be a valid handle.
        /// The WAVESFX_PARAM value of an enumeration type whose value identifies the desired parameter.
        /// A pointer to a double that receives the desired value of the parameter.
        /// The function returns true if this functions succeeds
        public static bool WavesFX_GetParameter(IntPtr wfx, UInt32 nParameter, out double pdValue)
        {
            IsDllLoadedException();
            // The out parameter must be assigned before the throwing lookup that follows, because
            // C# requires it on every exit path.
            pdValue = 0;

            var procedure = (WavesFX_GetParameter_Delegate)(GetProcedureToCall("WavesFX_GetParameter", typeof(WavesFX_GetParameter_Delegate)));

            return procedure(wfx, nParameter, out pdValue);            
        }

        /// Sets the value of parameter.
        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// The WAVESFX_PARAM value of an enumeration type whose value identifies the parameter to be set.
        /// The value to be set to the parameter.
        /// The function returns true if this functions succeeds
        public static bool WavesFX_SetParameter(IntPtr wfx, UInt32 nParameter, double pdValue)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_SetParameter_Delegate)(GetProcedureToCall("WavesFX_SetParameter", typeof(WavesFX_SetParameter_Delegate)));

            return procedure(wfx, nParameter, pdValue);
        }

        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// The The set of commands should have been defined between plugin and engine team, 
        /// Vendor-Specific API commands must have identifier in the range 0x40000000 through 0x7fffffff.
        /// Command-specific.
        /// pData A pointer to a application-defined parameter block.
        /// nDataSize
        /// Returns TRUE if the function succeeded, FALSE otherwise. 
        public static bool WavesFX_VendorSpecific(IntPtr wfx, UInt32 nVendor, UInt32 nCommand, IntPtr pData, UInt32 nDataSize)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_VendorSpecific_Delegate)(GetProcedureToCall("WavesFX_VendorSpecific", typeof(WavesFX_VendorSpecific_Delegate)));

            return procedure(wfx, nVendor, nCommand, pData, nDataSize);
        }

        /// Sets the value of chunk node in the QuavaviaAudio APO registry.
        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// The function returns true if this functions succeeds
        public static bool WavesFX_SetChunk(IntPtr wfx, UInt32 nParameter, IntPtr pBuffer, UInt64 nSize)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_SetChunk_Delegate)(GetProcedureToCall("WavesFX_SetChunk", typeof(WavesFX_SetChunk_Delegate)));

            return procedure(wfx, nParameter, pBuffer, nSize);
        }

        /// Retrieves the value of chunk node from the QuavaviaAudio APO registry.
        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// A pointer to a array of chars that receives the desired value.
        /// A pointer to a size_t that receives the desired chunk. size.
        /// The size of chunk should be no more than size_t.
        /// The function returns true if this functions succeeds
        public static bool WavesFX_GetChunk(IntPtr wfx, UInt32 nParameter, IntPtr pBuffer, ref UInt64 nSize)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_GetChunk_Delegate)(GetProcedureToCall("WavesFX_GetChunk", typeof(WavesFX_GetChunk_Delegate)));

            return procedure(wfx, nParameter, pBuffer, ref nSize);
        }

        /// Define allowed preset type combination by output mode and sound mode selection. Only displayed "Allowed" preset when switching output mode. The action toggles bit where toggle is defined as On->Off->On.
        /// handle of an WAVESFX object initialized using WavesFX_Initialize function.
        /// The desired output mode. If the parameter is 0, the function looks only matching the specified sound mode to the process.
        /// The desired sound mode. If the parameter is 0, the function looks only matching the specified output mode to the process.
        public static bool WavesFX_Preset_SetTypeEx(IntPtr wfx, Int32 nOutputMode, Int32 nSoundMode, UInt32 nTypesEnable, UInt32 nTypesDisable)
        {
            IsDllLoadedException();
            var procedure = (WavesFX_Preset_SetTypeEx_Delegate)(GetProcedureToCall("WavesFX_Preset_SetTypeEx", typeof(WavesFX_Preset_SetTypeEx_Delegate)));

            return procedure(wfx, nOutputMode, nSoundMode, nTypesEnable, nTypesDisable);
        }
        #endregion
    }
}

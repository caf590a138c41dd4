/*
 * Wraps the static WavesFXAPI calls in an ICommunication instance that holds one native effect
 * handle. Construction can pick a ShellType, which loads a 32- or 64-bit shell DLL into
 * WavesFXAPI's static library slot, so every instance shares that library. WavesFX_Initialize must
 * then succeed to store a handle in _wfx. Each later call forwards that handle to the matching
 * WavesFXAPI method, or returns false with no native call while no handle is held.
 */
using MiviTia.Communication.Unmanaged;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace MiviTia.Communication.Shell
{
    class ShellCommunication : ICommunication
    {
        /// <summary>
        /// The names ending in 64 are picked when the process is 64-bit, the others when it is
        /// 32-bit.
        /// </summary>
        private const string SHELL_64_DLL_NAME = "QuavaviaAudioAPOShell64.dll";
        private const string SHELL_32_DLL_NAME = "QuavaviaAudioAPOShell.dll";
        private const string SHELL_RPC_UWP_64_DLL_NAME = "QuavaviaAudioAPOShellRPC64.dll";
        private const string SHELL_RPC_UWP_32_DLL_NAME = "QuavaviaAudioAPOShellRPC.dll";
        private const string SHELL_RPC_64_DLL_NAME = "QuavaviaAudioAPOShellRPCNative64.dll";
        private const string SHELL_RPC_32_DLL_NAME = "QuavaviaAudioAPOShellRPCNative.dll";

        /// <summary>
        /// Handle returned by WavesFX_Initialize; IntPtr.Zero means no session, and every
        /// forwarding method then returns false.
        /// </summary>
        private IntPtr _wfx = IntPtr.Zero;
        /// <summary>
        /// Holds the construction arguments; only the first element is read, in Configure, to
        /// choose the shell type.
        /// </summary>
        private Object[] _paramArray;

        private bool IsWAVESFXAvailable
        {
            get
            {
                return IntPtr.Zero != _wfx;
            }
        }
        private string DirectShellDllName
        {
            get
            {
                string dllname;
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so a 64-bit process
                // gets QuavaviaAudioAPOShell64.dll; the two properties below choose the same way.
                if (IntPtr.Size == 8)
                {
                    dllname = SHELL_64_DLL_NAME;
                }
                else
                {
                    dllname = SHELL_32_DLL_NAME;
                }
                return dllname;
            }
        }
        private string RPCUniversalShellDllName
        {
            get
            {
                string dllname;
                if (IntPtr.Size == 8)
                {
                    dllname = SHELL_RPC_UWP_64_DLL_NAME;
                }
                else
                {
                    dllname = SHELL_RPC_UWP_32_DLL_NAME;
                }
                return dllname;
            }

        }
        private string RPCNativeShellDllName
        {
            get
            {
                string dllname;
                if (IntPtr.Size == 8)
                {
                    dllname = SHELL_RPC_64_DLL_NAME;
                }
                else
                {
                    dllname = SHELL_RPC_32_DLL_NAME;
                }
                return dllname;
            }

        }

        /// <summary>
        /// A literal null binds to paramArray itself and skips Configure; calling with no arguments
        /// gives an empty array, which Configure ignores, so no DLL is loaded in either case.
        /// </summary>
        public ShellCommunication(params Object[] paramArray)
        {
            if(null != paramArray)
            {
                Configure(paramArray);
            }
        }

        /// <summary>
        /// The two non-packaged variants are looked up beside the executing assembly, while
        /// eRPCUniversal passes a bare file name to LoadPackagedLibrary. A failed load throws with
        /// the Win32 error code, and an unlisted ShellType loads nothing without throwing.
        /// </summary>
        private void LoadDll(ShellType type)
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFullPath = string.Empty;
            int nError = 0;
            switch (type)
            {
                case ShellType.eDirect:
                    dllFullPath = Path.Combine(appPath, DirectShellDllName);
                    if (!string.IsNullOrEmpty(dllFullPath))
                    {
                        if (!WavesFXAPI.LoadDll(dllFullPath, out nError))
                        {
                            throw new Exception("eDirect Failed loading the dll '" + dllFullPath + "' Error =  " + nError);
                        }
                    }
                    break;
                case ShellType.eRPCUniversal:
                    dllFullPath = RPCUniversalShellDllName;
                    if (!string.IsNullOrEmpty(dllFullPath))
                    {
                        if (!WavesFXAPI.LoadPackagedDll(dllFullPath, out nError))
                        {
                            throw new Exception("eRPCUniversal Failed loading the dll '" + dllFullPath + "' Error =  " + nError);
                        }
                    }
                    break;
                case ShellType.eRPCNative:
                    // Example: a 64-bit process resolves the assembly folder joined with
                    // QuavaviaAudioAPOShellRPCNative64.dll.
                    dllFullPath = Path.Combine(appPath, RPCNativeShellDllName);
                    if (!string.IsNullOrEmpty(dllFullPath))
                    {
                        if(!WavesFXAPI.LoadDll(dllFullPath, out nError))
                        {
                            throw new Exception("eRPCNative Failed loading the dll '" + dllFullPath + "' Error =  " + nError);
                        }
                    }
                    break;
                default:
                    break;

            }
        }

        private void Configure(params Object[] paramArray)
        {
            _paramArray = paramArray;
            // The exact GetType comparison on the boxed value means only a ShellType in first
            // position triggers a load; a null, an integer or any other first argument leaves the
            // library unloaded unless another instance has already loaded it.
            if (_paramArray.Length > 0 && _paramArray[0] != null && _paramArray[0].GetType() == typeof(ShellType))
            {
                ShellType type = (ShellType)_paramArray[0];
                LoadDll(type);
            }
        }

        /// <summary>
        /// WavesFXAPI replaces an empty strConenction with its default initialization string and
        /// throws if no shell DLL is loaded. The result is true only for a non-zero handle, and a
        /// repeated call overwrites _wfx.
        /// </summary>
        public bool WavesFX_Initialize(string strConenction, Int32 nIgnore = 0, string szPath = "")
        {
            _wfx = WavesFXAPI.WavesFX_Initialize(strConenction, nIgnore, szPath);
            return IntPtr.Zero != _wfx;
        }

        public bool WavesFX_Uninitialize()
        {
            bool bRet = false;
            if(IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Uninitialize(_wfx);
                // Cleared whatever the native result, so later calls are refused even after a
                // failed uninitialization; WavesFXAPI also empties its cached delegates, so the
                // next session resolves the exports again.
                _wfx = IntPtr.Zero;
            }
            return bRet;
        }

        /// <summary>
        /// WavesFXAPI copies userData into unmanaged memory with Marshal.StructureToPtr, so it must
        /// be a type Marshal.SizeOf accepts. The wrapped callback is kept in a static field, which
        /// a later registration replaces.
        /// </summary>
        public bool WavesFX_RegisterChangeNotification(Action<UInt32, double, IntPtr> fnToCall, object userData)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_RegisterChangeNotification(_wfx, fnToCall, userData);
            }
            return bRet;
        }

        public bool WavesFX_Preset_RegisterChangeNotification(Action<Int32, Int32, IntPtr> fnToCall, object userData)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_RegisterChangeNotification(_wfx, fnToCall, userData);
            }

            return bRet;
        }

        /// <summary>
        /// Unlike the other wrappers, the WavesFXAPI call behind this one returns false instead of
        /// throwing when no library is loaded.
        /// </summary>
        public bool WavesFX_IsConnectionActive()
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_IsConnectionActive(_wfx);
            }

            return bRet;
        }

        /// <summary>
        /// The native call updates both modes; without a handle they keep the caller's values.
        /// </summary>
        public bool WavesFX_Preset_GetActive(ref Int32 nOutputMode, ref Int32 nSoundMode)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_GetActive(_wfx, ref nOutputMode, ref nSoundMode);
            }

            return bRet;
        }

        /// <summary>
        /// Even with a handle, a forwarding call can throw, because WavesFXAPI raises an exception
        /// when the loaded DLL lacks the requested export.
        /// </summary>
        public bool WavesFX_GetRuntimeData_Value(UInt32 Parameter, ref Int32 Value)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_GetRuntimeData_Value(_wfx, Parameter, ref Value);
            }

            return bRet;
        }

        /// <summary>
        /// This text overload resolves the native export WavesFX_GetRuntimeData_Text; nBufferSize
        /// passes through as given and is not checked against buffer here.
        /// </summary>
        public bool WavesFX_GetRuntimeData_Value(UInt32 Parameter, StringBuilder buffer, UInt32 nBufferSize)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_GetRuntimeData_Value(_wfx, Parameter, buffer, nBufferSize);
            }

            return bRet;
        }

        public bool WavesFX_Preset_GetName(StringBuilder buffer, UInt32 nBufferSize, Int32 nOutputMode, Int32 nSoundMode, Int32 nType)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_GetName(_wfx, buffer, nBufferSize, nOutputMode, nSoundMode, nType);
            }
            return bRet;
        }

        public bool WavesFX_Preset_GetOutputName(StringBuilder buffer, UInt32 nBufferSize, UInt32 nOutputMode)
        {
            bool bRet = false;
            if(IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_GetOutputName(_wfx, buffer, nBufferSize, nOutputMode);
            }
            return bRet;
        }

        public bool WavesFX_Preset_GetCount(ref UInt32 nOutputModeCount, ref UInt32 nSoundModeCount)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_GetCount(_wfx, ref nOutputModeCount, ref nSoundModeCount);
            }
            return bRet;
        }

        /// <summary>
        /// An out parameter must be assigned on every path, so the no-handle branch sets 0; a 0
        /// value alone does not show success, so check the return value.
        /// </summary>
        public bool WavesFX_GetParameter(UInt32 nParameter, out double pdValue)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_GetParameter(_wfx, nParameter, out pdValue);
            }
            else
            {
                pdValue = 0;
            }
            return bRet;
        }

        public bool WavesFX_SetParameter(UInt32 nParameter, double pdValue)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_SetParameter(_wfx, nParameter, pdValue);
            }
            return bRet;
        }

        public bool WavesFX_VendorSpecific(UInt32 nVendor, UInt32 nCommand, IntPtr pData, UInt32 nDataSize)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_VendorSpecific(_wfx, nVendor, nCommand, pData, nDataSize);
            }
            return bRet;
        }

        public bool WavesFX_SetChunk(UInt32 nParameter, IntPtr pBuffer, UInt64 nSize)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_SetChunk(_wfx, nParameter, pBuffer, nSize);
            }
            return bRet;
        }

        /// <summary>
        /// nSize is passed by reference so the native side can report the chunk size back; without
        /// a handle it is left unchanged.
        /// </summary>
        public bool WavesFX_GetChunk(UInt32 nParameter, IntPtr pBuffer, ref UInt64 nSize)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_GetChunk(_wfx, nParameter, pBuffer, ref nSize);
            }
            return bRet;
        }

        public bool WavesFX_Preset_SetTypeEx(Int32 nOutputMode, Int32 nSoundMode, UInt32 nTypesEnable, UInt32 nTypesDisable)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_SetTypeEx(_wfx, nOutputMode, nSoundMode, nTypesEnable, nTypesDisable);
            }
            return bRet;
        }

        public bool WavesFX_Preset_GetType(Int32 nOutputMode, Int32 nSoundMode, ref UInt32 nType)
        {
            bool bRet = false;
            if (IsWAVESFXAvailable)
            {
                bRet = WavesFXAPI.WavesFX_Preset_GetType(_wfx, nOutputMode, nSoundMode, ref nType);
            }
            return bRet;

        }
    }
}

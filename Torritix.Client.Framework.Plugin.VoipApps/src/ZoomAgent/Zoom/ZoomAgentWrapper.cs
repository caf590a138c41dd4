/*
 * Binds the native Zoom agent DLL through P/Invoke and wraps each export so native failures become
 * log entries and fallback results instead of exceptions. The static constructor checks both
 * native DLLs under Plugins\Bootstrap before any member of the type is used, and lets an
 * AuthenticationException escape so that the type cannot be used. The callback setters hand
 * stdcall delegates to the agent for meeting, button, visibility and chat changes, and the caller
 * must keep those delegates alive. Initialize falls back to InitializeState.UnKnown, the bool
 * methods fall back to false, and the setters only log.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using RalveZa.Plugin.VoipAppsPlugin.Zoom;
using MeetingState = Torritix.Enterprise.Client.Framework.Contract.VoipApps.MeetingState;

namespace RalveZa.Plugin.VoipAppsPlugin.ZoomAgent.Zoom
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal class ZoomAgentWrapper : IZoomAgentWrapper
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ZoomAgentWrapper));

        /// <summary>
        /// Both names are relative: DllImport resolves the agent by this name, while the static
        /// constructor prefixes Plugins\Bootstrap\ when checking the files.
        /// </summary>
        private const string ZOOMAGENT_DLL_PATH = "VoipAppsPlugin.ZoomAgent.dll";
        private const string ZOOMCLIENTSDK_DLL_PATH = "ZoomClientSdk.dll";

        /// <summary>
        /// Bool parameters and returns in these imports marshal as the 4-byte Win32 BOOL, the
        /// P/Invoke default for bool.
        /// </summary>
        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "Init", CharSet = CharSet.Auto)]
        private static extern InitializeState InitializeNative();

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "UnInit", CharSet = CharSet.Auto)]
        private static extern bool UnInitNative();

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "ToggleButton", CharSet = CharSet.Auto)]
        private static extern bool ToggleButtonNative(ButtonID buttonId);

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SetButtonOn", CharSet = CharSet.Auto)]
        private static extern bool SetButtonOnNative(ButtonID buttonId, bool on);

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SyncUpState", CharSet = CharSet.Auto)]
        private static extern bool SyncUpStateNative();

        /// <summary>
        /// StdCall has to match the convention the agent uses when it calls through these pointers;
        /// on x86 a mismatch corrupts the stack.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MeetingStateChangeCallback(MeetingState state);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ButtonStateChangCallback(ButtonID button, bool on);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ButtonVisibilityChangeCallback(ButtonID button, bool visible);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ChatMessageChangeCallback(bool available);

        /// <summary>
        /// Marshalling the delegate creates no reference that outlives the call, so the caller must
        /// keep the delegate reachable for as long as the agent may invoke the pointer.
        /// </summary>
        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SetMeetingStateChangeCallback", CharSet = CharSet.Auto)]
        private static extern void SetMeetingStateChangeCallbackNative(MeetingStateChangeCallback callback);

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SetButtonStateChangeCallback", CharSet = CharSet.Auto)]
        private static extern void SetButtonStateChangeCallbackNative(ButtonStateChangCallback callback);

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SetButtonVisibilityChangeCallback", CharSet = CharSet.Auto)]
        private static extern void SetButtonVisibilityChangeCallbackNative(ButtonVisibilityChangeCallback callback);

        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SetChatMessageChangeCallback", CharSet = CharSet.Auto)]
        private static extern void SetChatMessageChangeCallbackNative(ChatMessageChangeCallback callback);

        /// <summary>
        /// The path is marshalled explicitly as a UTF-16 LPWStr, independent of CharSet.Auto.
        /// </summary>
        [DllImport(ZOOMAGENT_DLL_PATH, EntryPoint = "SetApplicationDataPath", CharSet = CharSet.Auto)]
        private static extern void SetApplicationDataPathNative([MarshalAs(UnmanagedType.LPWStr)] string inString);

        /// <summary>
        /// Initializes static members of the <see cref="ZoomAgentWrapper"/> class.
        /// </summary>
        /// <exception cref="Exception">Thrown when constructor fails.</exception>
        static ZoomAgentWrapper()
        {
            try
            {
                // Each UnmanagedDllReference is constructed only to check its DLL and is disposed
                // at once by the empty using body; as the catch below shows, a missing valid
                // signature surfaces as an AuthenticationException.
                using (var reference = new UnmanagedDllReference(@"Plugins\Bootstrap\" + ZOOMAGENT_DLL_PATH))
                {

                }
                using (var reference = new UnmanagedDllReference(@"Plugins\Bootstrap\" + ZOOMCLIENTSDK_DLL_PATH))
                {

                }
            }
            catch (AuthenticationException e)
            {
                _Logger.Fatal("ZoomAgentWrapper: No valid signature found on " + ZOOMAGENT_DLL_PATH + " or " + ZOOMCLIENTSDK_DLL_PATH, e);
                // Any exception leaving a static constructor makes the runtime throw
                // TypeInitializationException on this and every later use of ZoomAgentWrapper in
                // the process.
                throw;
            }
        }

        public InitializeState Initialize()
        {
            try
            {
                // Any managed exception from the call, such as DllNotFoundException or
                // EntryPointNotFoundException, is logged and reported as UnKnown, which
                // ZoomApplication maps to Unavailable.
                return InitializeNative();
            }
            catch (Exception e)
            {
                _Logger.Error("Initialize: Call native function failed.", e);
                return InitializeState.UnKnown;
            }
        }

        public bool UnInitialize()
        {
            try
            {
                // False covers both an agent-reported failure and an exception, so callers cannot
                // tell the two apart.
                return UnInitNative();
            }
            catch (Exception e)
            {
                _Logger.Error("UnInitialize: Call native function failed.", e);
                return false;
            }
        }

        public void SetMeetingStateChangeCallback(MeetingStateChangeCallback callback)
        {
            try
            {
                // A failed registration is only logged; the caller gets no signal that the
                // callback was not set.
                SetMeetingStateChangeCallbackNative(callback);
            }
            catch (Exception e)
            {
                _Logger.Error("SetMeetingStateChangeCallback: Call native function failed.", e);
            }
        }

        public void SetButtonStateChangeCallback(ButtonStateChangCallback callback)
        {
            try
            {
                SetButtonStateChangeCallbackNative(callback);
            }
            catch (Exception e)
            {
                _Logger.Error("SetButtonStateChangeCallback: Call native function failed.", e);
            }
        }

        public void SetButtonVisibilityChangeCallback(ButtonVisibilityChangeCallback callback)
        {
            try
            {
                SetButtonVisibilityChangeCallbackNative(callback);
            }
            catch (Exception e)
            {
                _Logger.Error("SetButtonVisibilityChangeCallback: Call native function failed.", e);
            }
        }

        public void SetChatMessageChangeCallback(ChatMessageChangeCallback callback)
        {
            try
            {
                SetChatMessageChangeCallbackNative(callback);
            }
            catch (Exception e)
            {
                _Logger.Error("SetChatMessageChangeCallback: Call native function failed.", e);
            }
        }

        public void SetApplicationDataPath(string path)
        {
            try
            {
                SetApplicationDataPathNative(path);
            }
            catch (Exception e)
            {
                _Logger.Error("SetApplicationDataPath: Call native function failed.", e);
            }
        }

        public bool ToggleButton(ButtonID buttonId)
        {
            try
            {
                // As with the other bool wrappers, a thrown exception and a native false both end
                // as false.
                return ToggleButtonNative(buttonId);
            }
            catch (Exception e)
            {
                _Logger.Error("ToggleButton: Call native function failed.", e);
            }

            return false;
        }

        public bool SetButtonOn(ButtonID buttonId, bool buttonOn)
        {
            try
            {
                return SetButtonOnNative(buttonId, buttonOn);
            }
            catch (Exception e)
            {
                _Logger.Error("SetButtonOn: Call native function failed.", e);
            }

            return false;
        }

        public bool SyncUpState()
        {
            try
            {
                return SyncUpStateNative();
            }
            catch (Exception e)
            {
                _Logger.Error("SyncUpState: Call native function failed.", e);
            }

            return false;
        }
    }
}

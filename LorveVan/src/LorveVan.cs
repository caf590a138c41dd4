/*
 * Connects Windows power and session notifications and the console user's session to the rest of
 * the program, and sets default configuration values. Sleep/resume reaches subscribers in two
 * ways. SystemEventsListener runs a message loop on its own thread for a hidden window. Hibernate
 * registers a native power callback only while its event has subscribers. LogonUser subscribes, on
 * first use of the class, to logon, logoff, disconnect, reconnect and shell-ready notifications
 * and re-raises them; its helpers compare the process session with the active console session to
 * choose between acting directly and acting through the console user's token. Metadata,
 * DefaultConfig and Group describe XML-serialized configuration, with DefaultConfig filling in
 * fixed groups of string settings.
 */
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using _Process = System.Diagnostics.Process;

namespace LorveVan
{
    /// <summary>
    /// Lets any enum value report a display text taken from its DescriptionAttribute.
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// Finds the enum field whose name equals the value's ToString text and returns the first
        /// DescriptionAttribute's text; a member declared without the attribute returns its own
        /// name, so it reads the same as ToString.
        /// </summary>
        public static string GetDescription(this Enum enumValue) {

            var fi = enumValue.GetType().GetField(enumValue.ToString());
            var arrDesc = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (arrDesc.Length == 0) return enumValue.ToString();
            return arrDesc[0].Description;
        
        }
    }

    /// <summary>
    /// Runs a hidden window on a dedicated thread so sleep and resume notifications reach
    /// SystemEvent subscribers; StartSleepResumeEventListener must run before
    /// CloseSleepResumeEventListener has anything to close.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class SystemEventsListener
    {
        /// <summary>
        /// Handlers receive the event kind plus a payload whose type depends on it; sleep events
        /// carry a SleepStatus.
        /// </summary>
        public delegate void SystemEventHandler(SystemEventType type, object payload);

        private static Thread _thread = null;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemEventsListener));

        /// <summary>
        /// The window that receives the notifications; it is set on the pump thread, read by
        /// CloseSleepResumeEventListener from other threads, and stays null until the pump thread
        /// has created it.
        /// </summary>
        private static PowerEventHiddenWindowListener _listener = null;

        public static event SystemEventHandler SystemEvent;

        /// <summary>
        /// Runs on the dedicated thread: Application.Run blocks there processing messages until the
        /// listener window is closed, then the using block disposes it. Any exception is logged
        /// instead of ending the thread unhandled.
        /// </summary>
        private static void RunMessagePump()
        {
            try
            {
                using (_listener = new PowerEventHiddenWindowListener(IntPtr.Zero, SleepStatusCallback))
                {
                    // The window's messages are processed by this thread's loop, so the window is
                    // created on the same thread that runs the loop.
                    Application.Run(_listener);
                }

            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Called by the listener for each sleep-state change; it forwards the status as the
        /// payload of a SleepEvent and does nothing when nobody has subscribed.
        /// </summary>
        private static void SleepStatusCallback(SleepStatus status)
        {
            (SystemEvent)?.Invoke(SystemEventType.SleepEvent, status);
        }

        /// <summary>
        /// Each call creates and starts a new pump thread, which in turn creates a new listener
        /// window.
        /// </summary>
        public static void StartSleepResumeEventListener()
        {
            _thread = new Thread(RunMessagePump);
            _thread.Start();
        }

        /// <summary>
        /// Closing the window ends Application.Run on the pump thread, which then disposes the
        /// listener; if the pump has not created the window yet, _listener is null and the call
        /// does nothing.
        /// </summary>
        public static void CloseSleepResumeEventListener() => _listener?.Close();

    }

    public static class DirectoryInfoEx
    {
        public static ReparsePoint GetReparsePoint(this DirectoryInfo directoryInfo)
        {
            return new ReparsePoint(directoryInfo);
        }
    }

    public static class FileInfoEx
    {
        public static ReparsePoint GetReparsePoint(this FileInfo fileInfo)
        {
            return new ReparsePoint(fileInfo);
        }
    }

    /// <summary>
    /// Registers with the Powrprof suspend/resume notification API only while EventOccurred has
    /// subscribers, and turns suspend and automatic-resume notifications into HibernateStatus
    /// values.
    /// </summary>
    public static class Hibernate
    {
        private const int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// Power broadcast codes: only PBT_APMSUSPEND and PBT_APMRESUMEAUTOMATIC raise an event;
        /// the other PBT codes are recognised and ignored in DeviceNotifyCallback.
        /// </summary>
        private const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;
        /// <summary>
        /// Tells PowerRegisterSuspendResumeNotification that the recipient is a callback structure
        /// rather than a window handle.
        /// </summary>
        private const int DEVICE_NOTIFY_CALLBACK = 0x00000002;

        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern UInt32 PowerRegisterSuspendResumeNotification(UInt32 flags,
            ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle);

        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern UInt32 PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);

        /// <summary>
        /// Matches the native layout: the callback is marshalled as a function pointer, followed by
        /// a context pointer that is passed back on each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public DeviceNotifyCallbackRoutine Callback;
            public IntPtr Context;
        }
        /// <summary>
        /// Signature of the native callback; type carries the PBT code and the return value goes
        /// back to the system.
        /// </summary>
        private delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

        /// <summary>
        /// Filled in by registration and passed to PowerUnregisterSuspendResumeNotification when
        /// the last handler is removed.
        /// </summary>
        private static IntPtr _RegistrationHandle = new IntPtr();
        /// <summary>
        /// Kept in a static field so the callback delegate it holds stays referenced while native
        /// code can still call it; a delegate referenced only by a local variable could be
        /// collected.
        /// </summary>
        private static DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _Recipient;
        private static ILog _Logger = LogManager.GetLogger(typeof(Hibernate));

        /// <summary>
        /// The backing multicast delegate; a null value is how the accessors tell that there are no
        /// subscribers.
        /// </summary>
        private static event EventHandler<HibernateStatus> _EventOccurred;
        public static event EventHandler<HibernateStatus> EventOccurred
        {
            add
            {
                // The first subscriber triggers registration, so no native callback exists while
                // nobody listens; later subscribers only join the delegate list.
                if (_EventOccurred == null)
                {
                    InitHandler();
                }
                _EventOccurred += value;
            }
            remove
            {
                _EventOccurred -= value;
                // Removing the last handler leaves the delegate null and unregisters; adding a
                // handler afterwards registers again through InitHandler.
                if (_EventOccurred == null)
                {
                    Dispose();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private static void InitHandler()
        {
            // Fresh handle and recipient on every registration, so registering again after Dispose
            // does not reuse the old values.
            _RegistrationHandle = new IntPtr();
            _Recipient = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();
            _Recipient.Callback = new DeviceNotifyCallbackRoutine(DeviceNotifyCallback);
            _Recipient.Context = IntPtr.Zero;
            // The call fills _RegistrationHandle; its return code, 0 on success, is only logged.
            uint result = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK,
                ref _Recipient, ref _RegistrationHandle);

            _Logger.Info($"Hibernate event start result={result}");
        }

        [ExcludeFromCodeCoverage]
        private static void Dispose()
        {
            // A non-zero return means unregistration failed; it is logged and no exception is
            // thrown, so removing a handler never fails.
            uint result = PowerUnregisterSuspendResumeNotification(_RegistrationHandle);
            if (result != 0)
            {
                _Logger.Error($"{nameof(Dispose)} failed with errorCode: {result}");
            }
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/api/powrprof/nc-powrprof-device_notify_callback_routine
        /// </summary>
        private static int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
        {
            // Maps the PBT code: automatic resume raises Resume, suspend raises Suspend, three
            // other known codes are ignored and anything else is logged as unknown. Handlers
            // receive a null sender.
            switch (type)
            {
                case PBT_APMRESUMEAUTOMATIC:
                    _EventOccurred?.Invoke(null, HibernateStatus.Resume);
                    break;

                case PBT_APMSUSPEND:
                    _EventOccurred?.Invoke(null, HibernateStatus.Suspend);
                    break;

                case PBT_APMRESUMESUSPEND:
                case PBT_APMPOWERSTATUSCHANGE:
                case PBT_POWERSETTINGCHANGE:
                    break;
                default:
                    _Logger.Error("unknown event in DeviceNotifyCallback");
                    break;
            }
            // The callback reports success back to the system whatever the code was.
            return 0;
        }

    }

    /// <summary>
    /// Immutable payload for LogonUser.EventOccurred: the kind of session change plus the user name
    /// and session id reported with it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LogonEventArgs
    {
        public string UserName { get; }
        public uint SessionId { get; }
        public LogonEventType Type { get; }

        public LogonEventArgs(LogonEventType type, string userName, uint sessionId)
        {
            Type = type;
            UserName = userName;
            SessionId = sessionId;
        }
    }


    /// <summary>
    /// Turns session notifications into EventOccurred events, and runs processes or actions in the
    /// session attached to the physical console, choosing between a direct call and the console
    /// user's token depending on whether this process already runs in that session.
    /// </summary>
    public static class LogonUser
    {
        /// <summary>
        /// COM interface implemented by the subscriber below; the GUID binds it to the interface
        /// the event system calls through, and because COM dispatch follows declaration order, the
        /// methods must stay in this order.
        /// </summary>
        [ComImport]
        [Guid("D597BAB4-5B9F-11D1-8DD2-00AA004ABD5E")]
        private interface ISensLogon2
        {
            void Logon([MarshalAs(UnmanagedType.BStr)] string userName, uint sessionId);

            void Logoff([MarshalAs(UnmanagedType.BStr), In] string userName, uint sessionId);

            void SessionDisconnect([MarshalAs(UnmanagedType.BStr), In] string userName, uint sessionId);

            void SessionReconnect([MarshalAs(UnmanagedType.BStr), In] string userName, uint sessionId);

            void PostShell([MarshalAs(UnmanagedType.BStr), In] string userName, uint sessionId);
        }

        /// <summary>
        /// Subscriber object handed to the event system; each method logs the session id, raises
        /// EventOccurred with the matching LogonEventType, and catches handler exceptions so none
        /// propagate back into the COM caller.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private class SenseLogon2 : ISensLogon2
        {
            public void Logon(string userName, uint sessionId)
            {
                _Logger.Info($"{nameof(Logon)} sessionId:{sessionId}");
                try
                {
                    // The sender is this subscriber instance, not the LogonUser class; the null
                    // check skips raising when nobody has subscribed.
                    EventOccurred?.Invoke(this, new LogonEventArgs(LogonEventType.Logon, userName, sessionId));
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to invoke event when Logon", ex);
                }
            }

            public void Logoff(string userName, uint sessionId)
            {
                _Logger.Info($"{nameof(Logoff)} sessionId:{sessionId}");
                try
                {
                    EventOccurred?.Invoke(this, new LogonEventArgs(LogonEventType.Logoff, userName, sessionId));
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to invoke event when Logoff", ex);
                }
            }

            public void SessionDisconnect(string userName, uint sessionId)
            {
                _Logger.Info($"{nameof(SessionDisconnect)} sessionId:{sessionId}");
                try
                {
                    EventOccurred?.Invoke(this, new LogonEventArgs(LogonEventType.SessionDisconnect, userName, sessionId));
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to invoke event when SessionDisconnect", ex);
                }
            }

            public void SessionReconnect(string userName, uint sessionId)
            {
                _Logger.Info($"{nameof(SessionReconnect)} sessionId:{sessionId}");
                try
                {
                    EventOccurred?.Invoke(this, new LogonEventArgs(LogonEventType.SessionReconnect, userName, sessionId));
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to invoke event when SessionReconnect", ex);
                }
            }

            public void PostShell(string userName, uint sessionId)
            {
                _Logger.Info($"{nameof(PostShell)} User Logon and Shell is ready, sessionId:{sessionId}");
                try
                {
                    EventOccurred?.Invoke(this, new LogonEventArgs(LogonEventType.PostShell, userName, sessionId));
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to invoke event when PostShell", ex);
                }
            }
        }

        /// <summary>
        /// Raised from the subscriber's methods on whatever thread the event system uses to call
        /// them; exceptions thrown by handlers are logged and swallowed.
        /// </summary>
        public static event EventHandler<LogonEventArgs> EventOccurred;

        private static readonly ILog _Logger = Torritix.Obviria.Logger.LogManager
            .GetLogger(typeof(LogonUser));

        /// <summary>
        /// Session lookups sit behind delegates that IsLogonUserSessionEqualProcessSession reads
        /// through these fields; the static constructor binds them to the console-session API and
        /// the current process.
        /// </summary>
        private static Func<uint> _GetActiveConsoleSessionId;
        private static Func<int> _GetCurrentSessionId;
        /// <summary>
        /// The console-session value that means no session is attached; INFINITE has the same bits
        /// but serves as a wait timeout.
        /// </summary>
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;
        private const uint INFINITE = 0xFFFFFFFF;

        /// <summary>
        /// Runs once, on first use of any LogonUser member, so the logon subscription exists only
        /// after something touches this class; if it throws, the type cannot be used for the rest
        /// of the process.
        /// </summary>
        static LogonUser()
        {
            // https://docs.microsoft.com/en-us/windows/desktop/api/winbase/nf-winbase-wtsgetactiveconsolesessionid
            _GetActiveConsoleSessionId = Kernel.WTSGetActiveConsoleSessionId;
            _GetCurrentSessionId = () => Process.GetCurrentProcess().SessionId;


            _ToasterApp = "RalveZa.Systray.exe";

            // Adds a transient subscription in the COM+ catalog: the event class CLSID selects
            // which notifications arrive, and the live SenseLogon2 object receives them, so no
            // registered COM class is needed; SaveChanges commits it.
            var catalog = new COMAdmin.COMAdminCatalogClass();
            COMAdmin.ICatalogCollection subscriptions = (COMAdmin.ICatalogCollection)catalog.GetCollection("TransientSubscriptions");
            COMAdmin.ICatalogObject newSubscription = (COMAdmin.ICatalogObject)subscriptions.Add();
            newSubscription.set_Value("EventCLSID", Guid.Parse("D5978650-5B9F-11D1-8DD2-00AA004ABD5E").ToString("B"));
            newSubscription.set_Value("SubscriberInterface", new SenseLogon2());
            subscriptions.SaveChanges();

            _Logger.Info("Starting to listen user logon/ logoff events");
        }

        /// <summary>
        /// Executable file name under the install folder's Console directory, set once in the
        /// static constructor.
        /// </summary>
        private static readonly string _ToasterApp;

        /// <summary>
        /// Queries whether Start up allows notifications
        /// </summary>
        /// <returns>TRUE if start up allows notifications</returns>
        public static bool IsNotificationAllowed
        {
            get
            {
                const string funcName = "IsNotificationAllowed";
                // The helper is expected at <install folder>\Console\<_ToasterApp>.
                var filePath = Path.Combine(ApplicationData.InstallFolder, "Console", _ToasterApp);
                try
                {
                    // An AuthenticationException from this scope is treated as a missing or
                    // invalid signature, and the helper is not counted; the reference is disposed
                    // once the launch has finished.
                    using (new UnmanagedDllReference(filePath))
                    {
                        // Runs the helper with /NotificationState, waits for it and uses its exit
                        // code as the setting: 0 gives true, and any other code, including the -1
                        // LaunchProcess returns on failure, gives false.
                        int notificationSetting = LaunchProcess(filePath, "/NotificationState", true);
                        _Logger.Info($"{funcName}: NotificationSetting={notificationSetting}.");
                        if (notificationSetting == 0) // 0 is Allow notification
                            return true;
                    }
                }
                catch (AuthenticationException authex)
                {
                    _Logger.Fatal($"{funcName}: No valid signature found on {filePath}.", authex);
                    // not the right signature, don't launch it.
                }
                catch (Exception ex)
                {
                    _Logger.Error($"{funcName}: Failed to get notification setting.", ex);
                    // error occurred while launching it.
                }
                // Every failure path lands here, so an error reads the same as notifications being
                // disallowed.
                return false;
            }
        }

        /// <summary>
        /// Starts appPath in the console user's session and returns its exit code when waitForExit
        /// is true. When not waiting, or on any failure (logged, not thrown), it returns -1; for
        /// example, a successful start with waitForExit false still yields -1.
        /// </summary>
        public static int LaunchProcess(string appPath, string args, bool waitForExit)
        {
            int exitCode = -1;
            try
            {
                // When this process is already in the console session, a plain Process.Start runs
                // as the right user; otherwise the token-based path is needed to reach that
                // session.
                if (IsLogonUserSessionEqualProcessSession())
                {
                    // Hidden, with no console window and no output redirection; UseShellExecute
                    // must be false for CreateNoWindow to take effect.
                    using (var process = _Process.Start(new ProcessStartInfo
                    {
                        FileName = appPath,
                        Arguments = args,
                        UseShellExecute = false,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    }))
                    {
                        // Process.Start returns null when no new process was started; throwing
                        // lets the catch below log it and keep -1.
                        if (process == null)
                            throw new Exception("process cannot be found.");

                        if (waitForExit)
                        {
                            // Blocks the caller with no timeout until the child process exits.
                            process.WaitForExit();
                            exitCode = process.ExitCode;
                        }
                    }
                }
                else
                {
                    exitCode = LaunchProcessUsingAdvApi(appPath, args, waitForExit);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("LaunchProcess Failed to execute " + appPath, ex);
            }
            return exitCode;
        }

        /// <summary>
        /// True when this process runs in the console session, or when a console session exists and
        /// its user token can be obtained; a missing session, a failed token query or any exception
        /// yields false. The token is only probed and is closed in finally.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool HasActiveUserConsole()
        {
            IntPtr duplicateUserTokenHandle = IntPtr.Zero;
            try
            {
                // true if the current process session matches the active console session.
                if (IsLogonUserSessionEqualProcessSession())
                    return true;

                // Get the session attached to the physical console. If there is no session
                // attached to the physical console, WTSGetActiveConsoleSessionId returns 0xFFFFFFFF.
                uint sessionId = Kernel.WTSGetActiveConsoleSessionId();
                if (sessionId == INVALID_SESSION_ID)
                    return false;

                // get the user token of that session
                if (!WtsAPI.WTSQueryUserToken(sessionId, out duplicateUserTokenHandle))
                    return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (duplicateUserTokenHandle != IntPtr.Zero)
                    Kernel.CloseHandle(duplicateUserTokenHandle);
            }

            return true;
        }

        /// <summary>
        /// Runs action as the console user and returns true only if it completes without throwing;
        /// exceptions are logged and give false, and a null action still returns true. When
        /// enablePrivilege names a privilege, it is switched on in the user token first.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool Execute(Action action, string enablePrivilege = "")
        {
            bool result = false;
            IntPtr duplicateUserTokenHandle = IntPtr.Zero;
            try
            {
                // In the same session the action runs directly under the current identity, and
                // enablePrivilege is not applied.
                if (IsLogonUserSessionEqualProcessSession())
                {
                    action?.Invoke();
                    result = true;
                }
                else
                {
                    // A duplicated token owned by this method; finally closes it on every path.
                    duplicateUserTokenHandle = GetLogonUserImpersonationToken();

                    // Impersonate the logon user to enable privilege in the token which is required for running some of the actions.
                    if (!string.IsNullOrEmpty(enablePrivilege))
                    {
                        // A single-entry privilege list that enables just the named privilege;
                        // LookupPrivilegeValue fills its LUID from the name before
                        // AdjustTokenPrivileges applies it.
                        var privileges = new NativeMethods.TOKEN_PRIVILEGES
                        {
                            Attributes = NativeMethods.SE_PRIVILEGE_ENABLED,
                            PrivilegeCount = 1
                        };

                        NativeMethods.LookupPrivilegeValue(null, enablePrivilege, out privileges.Luid);
                        NativeMethods.AdjustTokenPrivileges(duplicateUserTokenHandle, false, ref privileges, 0,
                            IntPtr.Zero, IntPtr.Zero);
                    }

                    // RunImpersonated runs the lambda synchronously under the user's identity and
                    // reverts afterwards; result is set inside the lambda, so it becomes true only
                    // if the action returned normally.
                    using (WindowsIdentity wi = new WindowsIdentity(duplicateUserTokenHandle))
                    WindowsIdentity.RunImpersonated(wi.AccessToken, () =>
                    {
                        action?.Invoke();

                        result = true;
                    });
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Execute Failed to do Execute", ex);
            }
            finally
            {
                if (duplicateUserTokenHandle != IntPtr.Zero)
                    Kernel.CloseHandle(duplicateUserTokenHandle);
            }
            return result;
        }

        /// <summary>
        /// Creates the process through CreateProcessAsUser with the console user's token and a
        /// hidden window. It returns the exit code only when waitForExit is true; otherwise, or on
        /// a logged failure, it returns -1. finally closes the process, thread and token handles,
        /// even after the early return.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static int LaunchProcessUsingAdvApi(string appPath, string args, bool waitForExit)
        {
            int exitCode = -1;
            IntPtr userToken = IntPtr.Zero;
            Global.PROCESS_INFORMATION procInfo = default(Global.PROCESS_INFORMATION);
            try
            {
                var SecurityAttrs = default(Global.SECURITY_ATTRIBUTES);
                userToken = GetLogonUserImpersonationToken();

                Global.STARTUPINFO startInfo = default(Global.STARTUPINFO);
                // cb must hold the structure size for the API to accept it; STARTF_USESHOWWINDOW
                // makes wShowWindow count, and 0 is SW_HIDE.
                startInfo.cb = Marshal.SizeOf(startInfo);
                startInfo.dwFlags = (uint)Global.STARTF.STARTF_USESHOWWINDOW;
                startInfo.wShowWindow = 0;
                // The path is quoted so spaces in it are not read as argument breaks: C:\Program
                // Files\a.exe with args /x becomes "C:\Program Files\a.exe" /x. Because the
                // application name passed is null, the executable is taken from this command line.
                string cmdLine = "\"" + appPath + "\" " + args;
                if (!AdvAPI.CreateProcessAsUser(
                    userToken,
                    null,
                    cmdLine,
                    ref SecurityAttrs,
                    ref SecurityAttrs,
                    false,
                    0,
                    new IntPtr(0),
                    null,
                    ref startInfo,
                    out procInfo)
                    )
                {
                    // Read straight after the failing call, before any other call can overwrite
                    // the last error.
                    int lastError = Marshal.GetLastWin32Error();
                    Trace.WriteLine("CreateProcessAsUser failed with " + lastError);
                    throw new Win32Exception(lastError);
                }
                if (waitForExit)
                {
                    // Waits without a timeout, then reads the exit code; finally still runs after
                    // this return.
                    NativeMethods.WaitForSingleObject(procInfo.hProcess, INFINITE);
                    NativeMethods.GetExitCodeProcess(procInfo.hProcess, out exitCode);
                    return exitCode;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("LaunchProcessUsingAdvApi: " + appPath + " => Exception: " + ex.Message);
            }
            finally
            {
                if (procInfo.hProcess != IntPtr.Zero)
                    Kernel.CloseHandle(procInfo.hProcess);
                if (procInfo.hThread != IntPtr.Zero)
                    Kernel.CloseHandle(procInfo.hThread);
                if (userToken != IntPtr.Zero)
                    Kernel.CloseHandle(userToken);
            }
            return exitCode;
        }

        /// <summary>
        /// Launches the same way as LaunchProcessUsingAdvApi, but only for a console user whose
        /// token has a linked token, and the process is created with that linked token. A user
        /// without one causes an UnauthorizedAccessException, which is logged and yields -1.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static int LaunchProcessUsingAdvApiWithAdminPrivilege(string appPath, string args, bool waitForExit)
        {
            int exitCode = -1;
            IntPtr userToken = IntPtr.Zero;
            Global.PROCESS_INFORMATION procInfo = default(Global.PROCESS_INFORMATION);
            try
            {
                var SecurityAttrs = default(Global.SECURITY_ATTRIBUTES);
                // A default elevation type throws UnauthorizedAccessException; otherwise userToken
                // is replaced by the linked token from GetLogonUserLinkedToken, which is then
                // handed to CreateProcessAsUser and closed in finally.
                userToken = GetLogonUserImpersonationToken();
                
                // Check if the acquired logon user has admin privilege.
                if (!LogonUserHasAdminPrivilege(userToken))
                    throw new UnauthorizedAccessException();
                else
                    userToken = GetLogonUserLinkedToken(userToken);

                Global.STARTUPINFO startInfo = default(Global.STARTUPINFO);
                startInfo.cb = Marshal.SizeOf(startInfo);
                startInfo.dwFlags = (uint)Global.STARTF.STARTF_USESHOWWINDOW;
                startInfo.wShowWindow = 0;
                string cmdLine = "\"" + appPath + "\" " + args;
                if (!AdvAPI.CreateProcessAsUser(
                    userToken,
                    null,
                    cmdLine,
                    ref SecurityAttrs,
                    ref SecurityAttrs,
                    false,
                    0,
                    new IntPtr(0),
                    null,
                    ref startInfo,
                    out procInfo)
                    )
                {
                    int lastError = Marshal.GetLastWin32Error();
                    _Logger.Debug("CreateProcessAsUser failed with " + lastError);
                    throw new Win32Exception(lastError);
                }
                if (waitForExit)
                {
                    NativeMethods.WaitForSingleObject(procInfo.hProcess, INFINITE);
                    NativeMethods.GetExitCodeProcess(procInfo.hProcess, out exitCode);
                    return exitCode;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("LaunchProcessUsingAdvApi: " + appPath + " => Exception: " + ex.Message);
            }
            finally
            {
                if (procInfo.hProcess != IntPtr.Zero)
                    Kernel.CloseHandle(procInfo.hProcess);
                if (procInfo.hThread != IntPtr.Zero)
                    Kernel.CloseHandle(procInfo.hThread);
                if (userToken != IntPtr.Zero)
                    Kernel.CloseHandle(userToken);
            }
            return exitCode;
        }

        /// <summary>
        /// Reads the token's elevation type as an int: 1 (TokenElevationTypeDefault) means the
        /// token has no linked counterpart and yields false, while 2 (full) or 3 (limited) means a
        /// split token and yields true. A zero handle is replaced by the console user's token, and
        /// a failed query throws Win32Exception to the caller.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool LogonUserHasAdminPrivilege(IntPtr userToken)
        {
            const int TokenElevationTypeDefault = 1;

            if (userToken == IntPtr.Zero)
                userToken = GetLogonUserImpersonationToken();
            
            // The buffer is sized for the single int that TokenElevationType returns.
            int elevationSize = Marshal.SizeOf(typeof(int));
            IntPtr pElevation = Marshal.AllocHGlobal(elevationSize);
            uint param;
            if (!NativeMethods.GetTokenInformation(userToken, NativeMethods.TOKEN_INFORMATION_CLASS.TokenElevationType, pElevation, (uint)elevationSize, out param))
            {
                int lastError = Marshal.GetLastWin32Error();
                Trace.WriteLine("GetTokenInformation failed with " + lastError);
                throw new Win32Exception(lastError);
            }
            int elevation = Marshal.ReadInt32(pElevation);
            Marshal.FreeHGlobal(pElevation);

            return elevation != TokenElevationTypeDefault;
        }

        /// <summary>
        /// Two-step query: the first call, with no buffer, only reports the required size in param;
        /// the second fills a TOKEN_LINKED_TOKEN, and its handle is returned to the caller. If the
        /// second call fails, a Win32Exception with the last error is thrown.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static IntPtr GetLogonUserLinkedToken(IntPtr userToken)
        {
            uint param;
            NativeMethods.GetTokenInformation(userToken, NativeMethods.TOKEN_INFORMATION_CLASS.TokenLinkedToken, IntPtr.Zero, 0, out param);
            IntPtr pLinkedToken = Marshal.AllocHGlobal((int)param);
            if (NativeMethods.GetTokenInformation(userToken, NativeMethods.TOKEN_INFORMATION_CLASS.TokenLinkedToken, pLinkedToken, param, out param))
            {
                NativeMethods.TOKEN_LINKED_TOKEN linkedToken =
                    (NativeMethods.TOKEN_LINKED_TOKEN)
                    Marshal.PtrToStructure(pLinkedToken, typeof(NativeMethods.TOKEN_LINKED_TOKEN));
                Marshal.FreeHGlobal(pLinkedToken);

                return linkedToken.LinkedToken;
            }
            else
            {
                int lastError = Marshal.GetLastWin32Error();
                Trace.WriteLine("GetTokenInformation failed with " + lastError);
                throw new Win32Exception(lastError);
            }
        }

        /// <summary>
        /// True when this process runs in the console session. The int process session id and the
        /// uint console id are both widened to long before comparing, so the no-session value
        /// 0xFFFFFFFF (4294967295) never matches and gives false.
        /// </summary>
        private static bool IsLogonUserSessionEqualProcessSession()
        {
            // Get the session attached to the physical console. on a single user scenario, it is it.
            var sessionId = _GetActiveConsoleSessionId();
            
            // Check if the current process is associated with the physical console session.
            return _GetCurrentSessionId() == sessionId;
        }

        /// <summary>
        /// Returns a token for the console session's user: the current identity's token when this
        /// process is already in that session, otherwise a duplicated impersonation-level token
        /// with MAXIMUM_ALLOWED access. It throws Win32Exception when no console session exists or
        /// a query fails, and the caller owns the returned handle and must close it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static IntPtr GetLogonUserImpersonationToken()
        {
            const uint MAXIMUM_ALLOWED = 0x02000000;

            IntPtr hTokenDuped = IntPtr.Zero;
            IntPtr hUserToken = IntPtr.Zero;
            try
            {
                var SecurityAttrs = default(Global.SECURITY_ATTRIBUTES);
                // Get the session attached to the physical console.  If there is no session
                // attached to the physical console, WTSGetActiveConsoleSessionId returns 0xFFFFFFFF.
                uint sessionId = Kernel.WTSGetActiveConsoleSessionId();
                if (sessionId == INVALID_SESSION_ID)
                    throw new Win32Exception("No session attached to the physical console.");
                Trace.WriteLine("WTSGetActiveConsoleSessionId: " + sessionId);

                // Check if the current process is associated with the physical console session.
                if (Process.GetCurrentProcess().SessionId == sessionId)
                    return WindowsIdentity.GetCurrent().Token;

                // WTSQueryUserToken gives the session user's token; finally closes it whether or
                // not duplication succeeds, so on this path only the duplicate leaves the method.
                if (!WtsAPI.WTSQueryUserToken(sessionId, out hUserToken))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    Trace.WriteLine("WTSQueryUserToken failed with " + lastError);
                    throw new Win32Exception(lastError);
                }

                if (!AdvAPI.DuplicateTokenEx(hUserToken, MAXIMUM_ALLOWED, ref SecurityAttrs,
                    Global.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, Global.TOKEN_TYPE.TokenImpersonation, out hTokenDuped))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    Trace.WriteLine("DuplicateTokenEx failed with " + lastError);
                    throw new Win32Exception(lastError);
                }
                else
                    return hTokenDuped;
            }
            finally
            {
                if (hUserToken != IntPtr.Zero)
                    Kernel.CloseHandle(hUserToken);
            }
        }

    }

    /// <summary>
    /// XML-serializable metadata under a Configuration root; each property maps to a child element
    /// of the same name, and all values stay strings with no parsing or checks here.
    /// </summary>
    [Serializable]
    [XmlRoot("Configuration")]
    public class Metadata
    {
        [XmlElement(ElementName = "Checksum")]
        public string Checksum { get; set; }
        [XmlElement(ElementName = "Timestamp")]
        public string Timestamp { get; set; }
        [XmlElement(ElementName = "ConfigVersion")]
        public string ConfigVersion { get; set; }
        [XmlElement(ElementName = "DefaultConfig")]
        public string DefaultConfig { get; set; }
        [XmlElement(ElementName = "VersionConfig")]
        public string VersionConfig { get; set; }
        [XmlElement(ElementName = "LobConfig")]
        public string LobConfig { get; set; }
        [XmlElement(ElementName = "PlatformConfig")]
        public string PlatformConfig { get; set; }
        [XmlElement(ElementName = "ProductId")]
        public string ProductId { get; set; }
    }

    /// <summary>
    /// Built-in configuration: version 1.0.0 and eight groups of settings, with every value stored
    /// as a string for other code to interpret.
    /// </summary>
    public sealed class DefaultConfig : AppConfig
    {
        public DefaultConfig()
        {
            ConfigVersion = "1.0.0";
            Groups = new List<Group>();
            // Plugins lists eight plugin names under Unlicensed and leaves Bootstrap, Licensed and
            // Blocked empty; IProximitySensor, IPrivacy and INetwork get no settings group of
            // their own below.
            Groups.Add(new Group
            {
                Name = "Plugins",
                Properties = new List<Property>()
                {
                    new Property { Name = "Bootstrap", ValueList = new ValueList()},
                    new Property
                    {
                        Name = "Unlicensed",
                        ValueList = new ValueList(new List<Value>()
                        {
                            new Value("IDynamicCharge"),
                            new Value("IAppPerformance"),
                            new Value("IBatteryExtender"),
                            new Value("IProximitySensor"),
                            new Value("IAudio"),
                            new Value("IUpdate"),
                            new Value("IPrivacy"),
                            new Value("INetwork")
                        })
                    },
                    new Property
                    {
                        Name = "Licensed",
                        ValueList = new ValueList()
                    },
                    new Property { Name = "Blocked", ValueList = new ValueList() }
                }
            });
            // Each time uses the unit its name gives: 600 seconds is 10 minutes, and
            // CheckForConfigFileUpdateIntervalInDays 1 means once a day.
            Groups.Add(new Group
            {
                Name = "CoreSettings",
                Properties = new List<Property>()
                {
                    new Property {Name = "HandleLicenseAddedTimerInSecs", Value = new Value("30")},
                    new Property {Name = "HandleLicenseRemovedTimerInSecs", Value = new Value("30")},
                    new Property {Name = "UpdatePluginStateIntervalInSecs", Value = new Value("600")},
                    new Property {Name = "RequestInactivityIntervalInSecs", Value = new Value("600")},
                    new Property {Name = "CommandRequestTimeoutInSecs", Value = new Value("60")},
                    new Property {Name = "CheckForConfigFileUpdateIntervalInDays", Value = new Value("1")},
                    new Property {Name = "InstalledConfig", Value = new Value("true")}
                }
            });
            // 43200 minutes is 30 days (43200 / 60 / 24).
            Groups.Add(new Group
            {
                Name = "IUpdate",
                Properties = new List<Property>()
                {
                    new Property {Name = "PeriodicScanMinutesInterval", Value = new Value("43200")}
                }
            });
            // A 14-day gap between periodic scans; the IBatteryExtender group below uses the same
            // value.
            Groups.Add(new Group
            {
                Name = "IDynamicCharge",
                Properties = new List<Property>()
                {
                    new Property {Name = "PeriodicScanDayInterval", Value = new Value("14")}
                }
            });
            Groups.Add(new Group
            {
                Name = "IBatteryExtender",
                Properties = new List<Property>()
                {
                    new Property {Name = "PeriodicScanDayInterval", Value = new Value("14")}
                }
            });
            // Six numeric settings held as strings, such as a 14-day start interval and a
            // CPUTemperatureThreshold of 85, whose units follow only from the property names.
            Groups.Add(new Group
            {
                Name = "IAppPerformance",
                Properties = new List<Property>()
                {
                    new Property {Name = "StartMLIntervalInDays", Value = new Value("14")},
                    new Property {Name = "CPUUtilizationThreshold", Value = new Value("3")},
                    new Property {Name = "CPUTemperatureThreshold", Value = new Value("85")},
                    new Property {Name = "TemperatureExcursionCounterThreshold", Value = new Value("10")},
                    new Property {Name = "OemVarThreeCheckTimerInterval", Value = new Value("10")},
                    new Property {Name = "BatteryRSOCThreshold", Value = new Value("20")}
                }
            });
            // The only toast setting is a URI prefix, held as a string.
            Groups.Add(new Group
            {
                Name = "IToast",
                Properties = new List<Property>()
                {
                    new Property
                    {
                         Name = "AppProtocolUriPrefix", Value = new Value("ralveza.centennial://toasthandler/")
                    }
                }
            });
            // Audio telemetry runs on a one-day timer, with both feature states set to the string
            // "true".
            Groups.Add(new Group
            {
                Name = "IAudio",
                Properties = new List<Property>()
                {
                    new Property {Name = "AudioTelemetryTimerInDays", Value = new Value("1")},
                    new Property {Name = "AudioTelemetryNoiseReductionState", Value = new Value("true")},
                    new Property {Name = "AudioTelemetryVoiceMonitoringState", Value = new Value("true")}
                }
            });

        }
    }

    /// <summary>
    /// One named settings section: Name is written as an XML attribute, and each entry of
    /// Properties as a repeated Property element with no wrapping list element.
    /// </summary>
    [Serializable]
    public class Group
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading.
        /// </summary>
        public Group() { }

        /// <summary>
        /// Keeps a reference to the list passed in rather than copying it, so later changes to that
        /// list show here.
        /// </summary>
        public Group(string name, List<Property> properties)
        {
            Name = name;
            Properties = properties;
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Property")]
        public List<Property> Properties { get; set; }
    }
}

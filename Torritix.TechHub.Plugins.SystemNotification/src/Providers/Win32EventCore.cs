using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Plugins.SystemNotification.Providers;

public class Win32EventCore
{
    private readonly IDtpLog      _log;
    private          bool?        _hiddenWindowIsReady  = null;
    private          uint?        _hiddenWindowThreadId = null;

    // process messages which are sent and post by User32.PostThreadMessage
    private const int WM_USER_BATCH = 0x0400;
    
    /// <summary>
    /// Raised when a Win32 message has been received
    /// </summary>
    public event EventHandler<Win32MessageArgument> OnWin32MessagesReceived;

    private delegate nint WndProcDelegate(nint hWnd, uint msg, nuint wParam, nuint lParam);

    /// <summary>
    /// Static because the window class is registered with one function pointer; every message is
    /// forwarded to the singleton's subscribers before default handling.
    /// </summary>
    private static nint WindowProc(nint handle, uint message, nuint wParam, nuint lParam)
    {
        Shared.Log.Trace($"enter WindowProc({message})");

        var args = new Win32MessageArgument(message, wParam, lParam, DateTime.UtcNow);
        Instance.OnWin32MessagesReceived.SafeInvoke(Instance, args);

        // WM_DESTROY posts WM_QUIT so GetMessage returns 0 and the listener loop ends.
        if (message == PInvoke.User32.WM_DESTROY)
        {
            PInvoke.User32.PostQuitMessage(0);
            return nint.Zero;
        }

        return PInvoke.User32.DefWindowProc(handle, message, wParam, lParam);
    }


    // the thread which is used to listen and dispatch messages, 
    // PInvoke.User32.GetMessage which is invoked in this thread cannot return nor sleep
    private Thread   _listenerThread;
    
    
    
    /// <summary>
    /// On any failure this returns early and leaves _hiddenWindowHandle at zero, which
    /// ListenMessage turns into a false ready flag.
    /// </summary>
    private void CreateHiddenWindow()
    {
        // get the module handle of the current process
        var moduleHandle = PInvoke.Kernel32.GetModuleHandleByPtr(IntPtr.Zero);

        if (moduleHandle == IntPtr.Zero)
        {
            var error = Marshal.GetLastPInvokeError();

            _log.Error($"{GetType().Name}: failed to get module handle ({error})");

            return;
        }

        _log.Trace($"module handle (from GetModuleHandle): {moduleHandle}");
        var createStruct = PInvoke.User32.WNDCLASSEX.Create();
        {
            createStruct.instance  = moduleHandle;
            createStruct.wndProcFunc = Marshal.GetFunctionPointerForDelegate(_wndProcDelegate);
            createStruct.className = "Torritix.TechHub.SystemNotification";
        }

        // register class name
        var classAtom = PInvoke.User32.RegisterClassEx(ref createStruct);
        if (classAtom == 0)
        {
            var error = Marshal.GetLastPInvokeError();

            _log.Error($"{GetType().Name}: failed to register class ({error})");

            return;
        }
        _log.Trace("success in registering class");

        // HWND_MESSAGE makes a message-only window: it is never shown, receives no broadcasts, and
        // exists only as a handle for the notification registrations.
        _hiddenWindowHandle = PInvoke.User32.CreateWindowEx(
                                                            0,
                                                            classAtom,
                                                            createStruct.className,
                                                            0,
                                                            0,
                                                            0,
                                                            0,
                                                            0,
                                                            PInvoke.User32.HWND_MESSAGE,
                                                            IntPtr.Zero,
                                                            createStruct.instance,
                                                            IntPtr.Zero);
    }

    /// <summary>
    /// Held in a field so the delegate stays reachable for as long as the instance lives; the
    /// native window class keeps only the raw function pointer taken from it, which does not keep
    /// the delegate alive.
    /// </summary>
    private readonly WndProcDelegate _wndProcDelegate = WindowProc;
    nint _hiddenWindowHandle = nint.Zero;
    private readonly object            _hiddenWindowCreationSync    = new object();

    private void ListenMessage()
    {
        // since RegisterPowerSettingNotification needs a window handle, create one here
        CreateHiddenWindow();

        // The thread id and the ready flag are published under the same lock that
        // SyncHiddenWindowCreation waits on, so waiters see both values together; PulseAll runs
        // even when creation failed, so callers get an error instead of hanging.
        lock (_hiddenWindowCreationSync)
        {
            _hiddenWindowThreadId = PInvoke.Kernel32.GetCurrentThreadId();
            _hiddenWindowIsReady  = _hiddenWindowHandle != IntPtr.Zero;
            
            // Read before any other call, so the logged error still belongs to the failing window
            // creation.
            var error = Marshal.GetLastPInvokeError();
            if (_hiddenWindowIsReady == false)
                _log.Error($"{GetType().Name}: failed to create hidden window ({error})");
            else
                _log.Debug($"window handle: {_hiddenWindowHandle}");
            
            // notify completion of window creation 
            Monitor.PulseAll(_hiddenWindowCreationSync);
        }

        // release/stop immediately while CancellationToken has requested
        
        // the thread which process messages and executes actions in _batchQueue
        while (_cts.Token.IsCancellationRequested == false)
        {
            // GetMessage returns 0 on WM_QUIT and -1 on failure; both end the loop, so
            // cancellation is only noticed after a message arrives.
            if (PInvoke.User32.GetMessage(out var message, IntPtr.Zero, 0, 0) <= 0)
                break;

            // check if there is an action which is posted from PInvoke.User32.PostThreadMessage
            if (message.Message == WM_USER_BATCH)
            {
                // Drains every queued action for one WM_USER_BATCH, since several PostBatch calls
                // may be answered by a single wake-up; the lock is released before invoking so an
                // action can call PostBatch without deadlocking.
                while (_cts.Token.IsCancellationRequested == false)
                {
                    Action action;
                    lock (_batchQueue)
                    {
                        if (_batchQueue.TryDequeue(out action) == false)
                            break;
                    }

                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception e)
                    {
                        _log.Error($"{GetType().Name}: batch action failed ({e})");
                    }
                }
            }
            else
            {
                _log.Trace($"got message: {message.Message}");
                PInvoke.User32.TranslateMessage(ref message);
                PInvoke.User32.DispatchMessage(ref message);
            }
        }

        _log.Debug("message dispatching loop is done");
    }
    
    // pending actions for working with system notification, add by PostBatch and remove in ListenMessage.
    private readonly Queue<Action> _batchQueue = new Queue<Action>();
    
    private readonly CancellationTokenSource _cts = new();

    public object Sync = new object();


    /// <summary>
    /// Register a notification to receive event notifications of power setting change.
    /// </summary>
    /// <param name="powerSettingId">The GUID identifier for the notification to be registered. 
    /// For more information, see <a href="https://docs.microsoft.com/en-us/windows/win32/power/power-setting-guids">GUID definitions for power settings</a>.</param>
    /// <exception cref="DtpException"></exception>
    public void RegisterPowerSettingNotification(Guid powerSettingId)
    {
        SyncHiddenWindowCreation();

        // Registrations are reference counted per GUID: only the first call registers with the OS,
        // and later calls only raise the count.
        var powerSettingRegistrations = _powerSettingRegistrations;
        lock (powerSettingRegistrations)
        {
            // record if this has been registered, and adjust the reference count 
            if (powerSettingRegistrations.TryGetValue(powerSettingId, out var registration))
            {
                registration.RefCount += 1;
                _log.Debug($"power setting of GUID has been registered {registration.RefCount} times:  {powerSettingId}");
                return;
            }

            var notificationHandle = PInvoke.User32.RegisterPowerSettingNotification(
                                                                            _hiddenWindowHandle,
                                                                            ref powerSettingId, PInvoke.User32.DEVICE_NOTIFY_WINDOW_HANDLE);

            if (notificationHandle == nint.Zero)
            {
                var error = Marshal.GetLastPInvokeError();
                throw new DtpException($"failed to register power setting GUID: {powerSettingId} with error ({error})");
            }

            // Added only after the OS call succeeds, so a failed registration leaves no entry and
            // the next call tries again.
            powerSettingRegistrations.Add(powerSettingId, new NotificationRegistration()
            {
                Handle = notificationHandle, RefCount = 1
            });
        }
    }


    
    private class NotificationRegistration
    {
        public nint Handle;
        public int  RefCount;
    }
    
    /// <summary>
    /// Unregister the previously registered notification as specified by powerSettingRegid.
    /// </summary>
    /// <param name="powerSettingId">The GUID identifier for the notification to be registered. 
    /// For more information, see <a href="https://docs.microsoft.com/en-us/windows/win32/power/power-setting-guids">GUID definitions for power settings</a>.</param>
    public void DeregisterPowerSettingNotification(Guid powerSettingId)
    {
        var powerSettingRegistrations = _powerSettingRegistrations;
        lock (powerSettingRegistrations)
        {
            // is this registered? reduce the reference count
            if (powerSettingRegistrations.TryGetValue(powerSettingId, out var registration))
            {
                // The OS handle is released only when the count reaches zero; a deregister with no
                // matching entry is logged and changes nothing.
                registration.RefCount--;
                
                // ref-count reach 0, release registration
                if (registration.RefCount == 0)
                {
                    PInvoke.User32.UnregisterPowerSettingNotification(registration.Handle);
                    powerSettingRegistrations.Remove(powerSettingId);
                }
                
            }
            else
            {
                _log.Error($"cannot unregister the power setting GUID which hasn't been registered: {powerSettingId}");
            }
        }
    }


    private readonly Dictionary<Guid, NotificationRegistration> _powerSettingRegistrations = new();
    
    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/power/power-setting-guids
    /// </summary>
    /// <param name="pointer"></param>
    /// <param name="ps"></param>
    /// <param name="data"></param>
    /// <exception cref="ArgumentNullException"></exception>
    internal static void ExtractPowerSettingData(IntPtr pointer, out PInvoke.User32.POWERBROADCAST_SETTING ps, out byte[] data)
    {
        // The pointer is expected to be the lParam of a power-setting broadcast; zero is rejected
        // before any read.
        if (pointer == IntPtr.Zero)
        {
            throw new ArgumentNullException(nameof(pointer));
        }

        ps = (PInvoke.User32.POWERBROADCAST_SETTING) Marshal.PtrToStructure(pointer, typeof(PInvoke.User32.POWERBROADCAST_SETTING));
        
        data = new byte[ps.DataLength];
        // The payload starts at the Data field and runs DataLength bytes, so it is copied from
        // that offset and not from the end of the struct; for example, a DataLength of 4 copies 4
        // bytes.
        int dataOffset = (int)Marshal.OffsetOf<PInvoke.User32.POWERBROADCAST_SETTING>(nameof(PInvoke.User32.POWERBROADCAST_SETTING.Data));
        Marshal.Copy(pointer + dataOffset, data, 0, (int) ps.DataLength);
    }
    
    private nint _suspendResumeRegHandle;

    /// <summary>
    /// Set up power state change notifications in the application.
    /// Calling RegisterSuspendResumeNotification from your code causes the OS to divert those notifications normally sent to the window hWnd.
    /// </summary>
    /// <exception cref="DtpException"></exception>
    public void RegisterSuspendResumeNotification()
    {
        SyncHiddenWindowCreation();
        lock (_suspendResumeRegSync)
        {
            // A single handle is kept, so repeat calls are ignored and deregistration is not
            // counted.
            if (_suspendResumeRegHandle != IntPtr.Zero)
                return;

            _suspendResumeRegHandle = PInvoke.User32.RegisterSuspendResumeNotification(_hiddenWindowHandle, PInvoke.User32.DEVICE_NOTIFY_WINDOW_HANDLE);
            if (_suspendResumeRegHandle == IntPtr.Zero)
                throw new DtpException("failed to register suspend-resume notification");
        }
    }

    /// <summary>
    /// Unregisters receipt of power suspend notifications. 
    /// Unregisters an application's suspend-resume registration that was previously added by RegisterSuspendResumeNotification.
    /// </summary>
    public void DeregisterSuspendResumeNotification()
    {
        lock (_suspendResumeRegSync)
        {
            if (_suspendResumeRegHandle == IntPtr.Zero)
                return;
            if (PInvoke.User32.UnregisterSuspendResumeNotification(_suspendResumeRegHandle) == false)
                _log.Error("failed to unregister suspend-resume notification");
            // Cleared even when unregistering fails, so the next register call asks the OS again.
            _suspendResumeRegHandle = default;
        }
    }



    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-registerdevicenotificationa
    /// If hRecipient is a window handle, the return value is the notification handle.
    /// </summary>
    /// <param name="classGuid"></param>
    /// <exception cref="DtpException"></exception>
    public void RegisterDeviceNotification(Guid classGuid)
    {
        SyncHiddenWindowCreation();
        
        var deviceNotificationRegistrations = _deviceNotificationRegistrations;
        lock (deviceNotificationRegistrations)
        {
            if (deviceNotificationRegistrations.TryGetValue(classGuid, out var registration))
            {
                registration.RefCount += 1;
                _log.Debug($"class GUID has been registered {registration.RefCount} times:  {classGuid}");
                return;
            }

            var deviceInterface = new PInvoke.User32.DEV_BROADCAST_DEVICEINTERFACE()
            {
                Size       = (uint) Marshal.SizeOf(default(PInvoke.User32.DEV_BROADCAST_DEVICEINTERFACE)),
                DeviceType = PInvoke.User32.DBT_DEVTYP_DEVICEINTERFACE,
                ClassGuid  = classGuid,
            };

            var size        = Marshal.SizeOf(deviceInterface);
            var dataPointer = Marshal.AllocHGlobal(size);

            // Frees the unmanaged buffer on every path, including the throw when registration
            // fails.
            using var disposable = new Disposable(() => Marshal.FreeHGlobal(dataPointer));
            {
                Marshal.StructureToPtr(deviceInterface, dataPointer, false);
                var notificationHandle = PInvoke.User32.RegisterDeviceNotification(_hiddenWindowHandle, dataPointer, PInvoke.User32.DEVICE_NOTIFY_WINDOW_HANDLE);

                if (notificationHandle == nint.Zero)
                {
                    throw new DtpException($"failed to register class GUID: {classGuid}");
                }

                deviceNotificationRegistrations.Add(classGuid, new NotificationRegistration()
                {
                    Handle = notificationHandle, RefCount = 1,
                });
            }
        }
    }

    public void DeregisterDeviceNotification(Guid classGuid)
    {
        var deviceNotificationRegistrations = _deviceNotificationRegistrations;
        lock (deviceNotificationRegistrations)
        {
            // is this registered? reduce the reference count
            if (deviceNotificationRegistrations.TryGetValue(classGuid, out var registration))
            {
                registration.RefCount--;
                
                // ref-count reach 0, release registration
                if (registration.RefCount == 0)
                {
                    PInvoke.User32.UnregisterDeviceNotification(registration.Handle);
                    deviceNotificationRegistrations.Remove(classGuid);
                }
            }
            else
            {
                _log.Error($"cannot unregister the class GUID which hasn't been registered: {classGuid}");
            }
        }
    }

    private readonly object                        _suspendResumeRegSync = new object();
    private readonly Dictionary<Guid, NotificationRegistration> _deviceNotificationRegistrations = new();


    private Win32EventCore()
    {
        _log = Shared.Log;
        
        // start a thread to listen on hidden window
        _listenerThread = new Thread(ListenMessage) {IsBackground = true, Name = "Win32MessageLoop",};
        _listenerThread.Start();
    }


    /// <summary>
    /// Lazy creation means the listener thread starts on the first use of Instance.
    /// </summary>
    private static readonly Lazy<Win32EventCore> _lazyInstance = new(() => new Win32EventCore());

    /// <summary>
    /// Gets the singleton instance of the <see cref="Win32EventCore"/>.
    /// </summary>
    /// <value>The singleton instance of the <see cref="Win32EventCore"/>.</value>
    public static Win32EventCore Instance => _lazyInstance.Value;


    /// <summary>
    /// If input (for example, a batch operation) is waiting for hidden window to be created, this method blocks the user thread until the user thread is notified, e.g. window creation has been completed or cancelled.
    /// </summary>
    /// <exception cref="TimeoutException"></exception>
    private void SyncHiddenWindowCreation()
    {
        // A null flag means the listener thread has not finished yet; a pulse or the 5 second
        // timeout ends the wait, and the flag is checked again afterwards so a failed creation
        // also throws.
        lock (_hiddenWindowCreationSync)
        {
            if (_hiddenWindowIsReady == null)
            {
                // wait for hidden window creation to be completed
                if (Monitor.Wait(_hiddenWindowCreationSync, TimeSpan.FromSeconds(5)) == false)
                    throw new TimeoutException("hidden window creation is timed out");
            }

            // if hidden failed to create, give up
            if (_hiddenWindowIsReady is false)
                throw new TimeoutException("hidden window cannot be created");
        }
    }

    /// <summary>
    /// Execute a batch logic in the module message-loop thread.
    /// </summary>
    public void PostBatch(Action batch)
    {
        // PostThreadMessage requires thread id while it can be got only after hidden window is created
        lock (_batchQueue)
        {
            // Queued before waiting on the window, so the action is kept even if the wait throws;
            // it then runs with a later batch message.
            _batchQueue.Enqueue(batch);
        }
        
        SyncHiddenWindowCreation();

        unchecked
        {
            // The thread id is set only once the wait has succeeded, so reading Value here is
            // always done after it was set.
            PInvoke.User32.PostThreadMessage(_hiddenWindowThreadId.Value, WM_USER_BATCH, 0, 0);
        }
    }

    public void Exit()
    {
        lock (Sync)
        {
            // Guarded so that a second Exit call posts no further cancellation.
            if (_isExited) return;
            _isExited = true;
        }

        // Cancelling from inside the loop thread stops the loop after the current action; the join
        // waits at most one second, and the thread is a background thread.
        PostBatch(() => _cts.Cancel());
        
        _listenerThread?.Join(TimeSpan.FromSeconds(1));
    }

    private bool _isExited;
}

namespace Torritix.UUE.VideoPlugin.Core;

/// <summary>
/// Raises <see cref="ActiveWindowChanged"/> with the window handle each time another window comes to the foreground,
/// from a foreground-event hook on a thread of its own (the hook needs that thread's message loop).
/// </summary>
public sealed class ActiveWindowTrigger
{
    private const uint WM_QUIT = 0x0012;
    private WinEventDelegate _callback;
    private uint _threadId;
    private Task _loop;

    public event EventHandler<IntPtr> ActiveWindowChanged;

    public Task StartAsync()
    {
        if (_loop is { IsCompleted: false })
        {
            return _loop;
        }

        var started = new TaskCompletionSource();
        _loop = Task.Factory.StartNew(() =>
        {
            _threadId = Win32.GetCurrentThreadId();
            _callback = (hook, eventType, hwnd, idObject, idChild, thread, time) => ActiveWindowChanged?.Invoke(this, hwnd);
            IntPtr hook = Win32.SetWinEventHook(Win32.EVENT_SYSTEM_FOREGROUND, Win32.EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, _callback, 0, 0, Win32.WINEVENT_OUTOFCONTEXT);
            started.SetResult();
            try
            {
                while (Win32.GetMessage(out _, IntPtr.Zero, 0, 0) > 0)
                {
                }
            }
            finally
            {
                Win32.UnhookWinEvent(hook);
            }
        }, TaskCreationOptions.LongRunning);
        return Task.WhenAny(started.Task, _loop).Unwrap();
    }

    public void Stop()
    {
        if (_loop is { IsCompleted: false })
        {
            Win32.PostThreadMessage(_threadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
        }
    }
}

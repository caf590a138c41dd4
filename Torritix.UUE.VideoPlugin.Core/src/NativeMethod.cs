/*
 * Declares a delegate whose parameters match the Win32 WinEventProc hook callback.
 */
namespace Torritix.UUE.VideoPlugin.Core;

public delegate void WinEventDelegate(
    IntPtr hWinEventHook,
    uint eventType,
    IntPtr hwnd,
    int idObject,
    int idChild,
    uint dwEventThread,
    uint dwmsEventTime);

using System;
using System.Windows.Forms;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Hidden window that receives the system's resume and clock-change broadcasts and reports them through
    /// <see cref="SleepOrTimeChangeCallback"/> (true: resumed from sleep, false: clock changed).
    /// </summary>
    internal sealed class SleepOrTimeEvent : Form
    {
        private const int WM_TIMECHANGE = 0x001E;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;

        public static event Action<bool> SleepOrTimeChangeCallback;

        public SleepOrTimeEvent(IntPtr mainWindowHandle)
        {
            ShowInTaskbar = false;
            // Owned by the application's main window when it has one, so it closes with it.
            if (mainWindowHandle != IntPtr.Zero)
            {
                Owner = FromHandle(mainWindowHandle) as Form;
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            base.SetVisibleCore(false);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_TIMECHANGE)
            {
                SleepOrTimeChangeCallback?.Invoke(false);
            }
            else if (m.Msg == WM_POWERBROADCAST && (m.WParam.ToInt32() == PBT_APMRESUMESUSPEND || m.WParam.ToInt32() == PBT_APMRESUMEAUTOMATIC))
            {
                SleepOrTimeChangeCallback?.Invoke(true);
            }
            base.WndProc(ref m);
        }
    }
}

/*
 * A hidden, borderless, minimized WinForms window that receives power broadcasts for the console
 * display state and reports them through a callback. The constructor stores the callback and, if
 * given a parent window, reparents the form to it. The Load handler registers the window handle
 * for the notification, and the FormClosing handler unregisters it. WndProc turns each
 * display-state broadcast into a SleepStatus and passes every message on to the base form. The
 * registration handles are static, so every instance of the form shares them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torritix.Obviria.Logger;
using System.Diagnostics.CodeAnalysis;

namespace LorveVan
{
    public class PowerEventHiddenWindowListener : Form
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PowerEventHiddenWindowListener));
        /// <summary>
        /// The WPARAM value for a power-setting change inside WM_POWERBROADCAST; WndProc compares
        /// both against the raw message.
        /// </summary>
        private static readonly int PBT_POWERSETTINGCHANGE = 0x00008013;
        private static readonly int WM_POWERBROADCAST = 0x0218;
        private static IntPtr _RegistrationHandle = IntPtr.Zero;
        private static Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");
        /// <summary>
        /// Static, so shared by every instance; a second registration replaces the stored handle.
        /// </summary>
        private static IntPtr _PowerSettingHandle = IntPtr.Zero;
        private Action<SleepStatus> _SleepStatusChangeCallback;

        /// <summary>
        /// Data maps only the first byte of the payload, and WndProc reads just that byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

        [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);

        public PowerEventHiddenWindowListener(IntPtr mainWindow, Action<SleepStatus> callback)
        {
            InitializeComponent();

            _SleepStatusChangeCallback = callback;

            if (mainWindow != IntPtr.Zero)
            {
                // Reading Handle creates the native window here, before Load runs; SetParent's
                // result is not checked.
                SetParent(this.Handle, mainWindow);
            }
        }

        private void PowerEventHiddenWindowListener_Load(object sender, System.EventArgs e)
        {
            _Logger.Info($"PowerEventHiddenWindowListener_Load");
            // Registration waits for Load because the window handle is the recipient; Flags 0
            // tells the API that the recipient is a window handle.
            RegisterPowerSettingsHandle(this.Handle);
        }

        private void PowerEventHiddenWindowListener_FormClosing(object sender, FormClosingEventArgs e)
        {
            _Logger.Info($"PowerEventHiddenWindowListener_FormClosing");
            UnregisterPowerSettingsHandle();
        }

        [ExcludeFromCodeCoverage]
        protected override void WndProc(ref Message message)
        {
            if (message.Msg == WM_POWERBROADCAST)
            {
                if (message.WParam.ToInt32() == PBT_POWERSETTINGCHANGE)
                {
                    // LParam points to the native structure, and PtrToStructure copies it so its
                    // fields can be read in managed code.
                    var ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(message.LParam, typeof(POWERBROADCAST_SETTING));
                    if (ps.PowerSetting == GUID_CONSOLE_DISPLAY_STATE)
                    {
                        // A display state of 0 maps to power saving; any other value is treated as
                        // resumed.
                        if (ps.Data == 0)
                        {
                            _Logger.Info("System slept");
                        }
                        else
                        {
                            _Logger.Info("System resumed");
                        }
                        // The callback runs on the thread that pumps this window's messages.
                        _SleepStatusChangeCallback?.Invoke(ps.Data == 0 ? SleepStatus.InPowerSavingMode : SleepStatus.OutOfPowerSavingMode);
                    }
                }
            }

            // Every message, handled or not, goes to the base form so normal window behaviour
            // continues.
            base.WndProc(ref message);
        }

        [ExcludeFromCodeCoverage]
        private static void RegisterPowerSettingsHandle(IntPtr serviceHandle)
        {
            try
            {
                _PowerSettingHandle = RegisterPowerSettingNotification(serviceHandle, ref GUID_CONSOLE_DISPLAY_STATE, 0);
                // A zero handle means registration failed; the failure is only logged, and no
                // sleep events will arrive.
                if (_PowerSettingHandle == IntPtr.Zero)
                {
                    _Logger.Info("RegisterPowerSettingsHandle: Failed to register power setting notification");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info("UnregisterPowerSettingsHandle: Exception:", ex);
            }
        }

        [ExcludeFromCodeCoverage]
        private static void UnregisterPowerSettingsHandle()
        {
            try
            {
                // The handle is cleared only when unregistering succeeds; a failed attempt leaves
                // it set.
                if (_PowerSettingHandle != IntPtr.Zero)
                {
                    if (UnregisterPowerSettingNotification(_PowerSettingHandle))
                    {
                        _PowerSettingHandle = IntPtr.Zero;
                    }
                    else
                    {
                        _Logger.Info("UnregisterPowerSettingsHandle: Failed to unregister power setting notification");
                    }
                }
                if (_RegistrationHandle != IntPtr.Zero)
                {
                    PowerUnregisterSuspendResumeNotification(_RegistrationHandle);
                    _RegistrationHandle = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                _Logger.Info("UnregisterPowerSettingsHandle: Exception:", ex);
            }
        }

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The zero client size and minimized state keep the window out of sight. The Load and
        /// FormClosing handlers are wired here, so registration depends on this method running in
        /// the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PowerEventHiddenWindowListener";
            this.Text = "PowerEventHiddenWindowListener";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            
            Load += new System.EventHandler(this.PowerEventHiddenWindowListener_Load);
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PowerEventHiddenWindowListener_FormClosing);

            this.ResumeLayout(false);
        }

        
    }

}

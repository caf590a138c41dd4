/*
 * Keeps an invisible, minimized form whose window procedure watches for device-change messages. On
 * each one it re-reads the WMI monitor count and compares it with the cached value. When the count
 * differs, it logs the change and raises a static event on a thread-pool task. Subscribers attach
 * through the static event, so all instances share one handler list.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    // This class will listen for WM_DEVICE_CHANGE messages. When it hits any with a count change, it triggers the event.
    public class MonitorListener : Form
    {
        /// <summary>
        /// Win32 WM_DEVICECHANGE message id.
        /// </summary>
        public const int WmDeviceChange = 0x219;

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(MonitorListener));
        private static event EventHandler _EventOccurred;
        public static event EventHandler EventOccurred
        {
            add => _EventOccurred += value;
            remove => _EventOccurred -= value;
        }

        /// <summary>
        /// Read when the form is constructed, so the first change is measured against the count at
        /// startup.
        /// </summary>
        private int _MonitorCount = PnPEntityExtensions.GetWmiMonitorCount();

        public MonitorListener() => InitializeComponent();

        protected override void WndProc(ref Message msg)
        {
            int previousMonitorCount;
            if(msg.Msg == WmDeviceChange)
            {   // Check on any WM_DEVICE_CHANGE
                previousMonitorCount = _MonitorCount;
                // For example, cached 1, then a second monitor is plugged in: previous 1, new 2,
                // so the event fires; other device changes only refresh the cache.
                _MonitorCount = PnPEntityExtensions.GetWmiMonitorCount();
                if(_MonitorCount != previousMonitorCount)
                {   // Fire and forget the event triggering
                    // Handlers run on a pool thread, not the UI thread.
                    Task.Run(() => 
                    {
                        _Logger.Info($"WM_DEVICE_CHANGE TRIGGERED monitor Count: {previousMonitorCount} -> {_MonitorCount}");
                        // Subscribers receive null event arguments.
                        _EventOccurred?.Invoke(this, null);
                    });
                }
            }
            // Every message, including device changes, still gets default handling.
            base.WndProc(ref msg);
        }

        #region Designer Code
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // MonitorListener
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(120, 0);
            this.Name = "MonitorListener";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "MonitorListener";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);
        }
        #endregion
    }
}

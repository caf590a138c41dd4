/*
 * Shows a borderless form, kept off the taskbar, that is painted with a tiled pattern image. A
 * click, a key press, any key down other than Escape, or a mouse move to a new point asks a
 * notification service for one custom popup. The form keeps the guid of the popup it requested and
 * blocks further requests until the shared dictionary reports that guid removed. Escape makes the
 * service remove the popups recorded under the dictionary's "OdNotification" and "OdSnooze"
 * entries, then closes the form.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Notification;
using Torritix.UUE.CoreInterfaces;
using Torritix.UUE.SystrayPlugin.Core.Helpers;
using Torritix.UUE.UICommon.Base;
using Microsoft.VisualStudio.Threading;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using OnScreenDisplayType = Torritix.UUE.CoreCommon.Notification.NotificationEnums.OnScreenDisplayType;

namespace Torritix.UUE.SystrayPopupPlugin.Views
{
    [ExcludeFromCodeCoverage]
    public partial class NoiseForm : Form
    {
        /// <summary>
        /// Built once in the constructor and tiled by OnPaintBackground on every background paint.
        /// </summary>
        private Image _backgroundImage;
        private readonly string? _customNotification;
        private readonly NotificationDictionary _updOsDsDictionary;
        /// <summary>
        /// Set by outside code; for the two frequent-toaster display types, true stops new requests
        /// while the form is visible.
        /// </summary>
        public bool IsEnableButtonClicked { get; set; }
        private ITitanNotification? _titanNotification;
        private readonly OnScreenDisplayType? _onScreenDisplayType;
        /// <summary>
        /// Last mouse position seen, so repeated MouseMove events at the same point do not request
        /// again.
        /// </summary>
        private System.Drawing.Point _lastMove = new System.Drawing.Point();
        /// <summary>
        /// Non-null while a requested popup is outstanding; ShowPopup does nothing until the
        /// dictionary reports this guid removed.
        /// </summary>
        private Guid? _newPopupGuid;
        private readonly ILog? _log;

        public NoiseForm(ILog? log, string? customNotification, NotificationDictionary updOsDsDictionary, OnScreenDisplayType? onScreenDisplayType)
        {
            InitializeComponent();
            _log = log;
            _customNotification = customNotification;
            _updOsDsDictionary = updOsDsDictionary;
            // The subscription is how _newPopupGuid returns to null, which reopens ShowPopup for
            // another request.
            _updOsDsDictionary.AddOrUpdateChanged += _updOsDsDictionary_AddOrUpdateChanged;
            _onScreenDisplayType = onScreenDisplayType;
            // BeginInit and EndInit bracket the property set, so the image loads with UriSource
            // already assigned.
            var imageSource = new System.Windows.Media.Imaging.BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = new Uri("pack://application:,,,/Torritix.UUE.SystrayPopupPlugin;component/Assets/pattern09.png", UriKind.Absolute);
            imageSource.EndInit();
            _backgroundImage = ConvertToBitmap(imageSource);
            // May be null; ShowPopup and ClosePopupAsync repeat the lookup whenever it is still
            // null.
            _titanNotification = GetTitanNotificationPlugin();
        }

        /// <summary>
        /// Encodes the WPF image as BMP into a memory stream and decodes it with GDI+; the copy
        /// made on return does not depend on the stream, which is disposed when the method ends.
        /// </summary>
        private static System.Drawing.Bitmap? ConvertToBitmap(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            using (var outStream = new System.IO.MemoryStream())
            {
                var enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                using (var bitmap = new System.Drawing.Bitmap(outStream))
                {
                    return new System.Drawing.Bitmap(bitmap);
                }
            }
        }

        private async void NoiseForm_KeyDown(object sender, KeyEventArgs e)
        {
            // The await lets the popup removals finish before Close runs.
            if (e.KeyCode == Keys.Escape)
            {
                await ClosePopupAsync();
                Close();
            }
            else
            {
                ShowPopup();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using (var texture = new TextureBrush(_backgroundImage))
            {
                // The texture brush repeats the image until the whole Width by Height area is
                // covered.
                e.Graphics.FillRectangle(texture, 0, 0, Width, Height);
            }
        }

        private async void NoiseForm_Click(object sender, EventArgs e)
        {
            ShowPopup();
        }

        private async void ShowPopup()
        {
            // The guard applies only to these two types; every other type, or a null type, falls
            // through to the request.
            if (_onScreenDisplayType != null && (_onScreenDisplayType == OnScreenDisplayType.GenericReminderFrequentToaster || _onScreenDisplayType == OnScreenDisplayType.CriticalReminderFrequentToaster))
            {
                if (Visible && IsEnableButtonClicked == true)
                {
                    return;
                }
            }

            if (_newPopupGuid == null)
            {
                if (_titanNotification is null)
                {
                    _titanNotification = GetTitanNotificationPlugin();
                }

                // Both dictionary entries are the ids that ClosePopupAsync removes, and a popup is
                // requested only when both are Guid.Empty.
                if (_titanNotification is not null &&
                        _updOsDsDictionary["OdNotification"] == Guid.Empty &&
                        _updOsDsDictionary["OdSnooze"] == Guid.Empty)
                {
                    // Run blocks the UI thread until the service returns the guid. The duration
                    // opens 5 seconds after the call and ends 15 minutes after it: a call at
                    // 10:00:00 gives 10:00:05 to 10:15:00.
                    var factory = new JoinableTaskFactory(new JoinableTaskContext());
                    _newPopupGuid = factory.Run(() =>
                      {
                          return _titanNotification.NewCustomPopup(new Guid("{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}"), new Guid("{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}"), _customNotification, new NotificationDuration(new DateTimeOffset(DateTime.Now.AddSeconds(5)), new DateTimeOffset(DateTime.Now.AddMinutes(15))), string.Empty, System.Threading.CancellationToken.None);
                      });
                }
            }
        }

        private void _updOsDsDictionary_AddOrUpdateChanged(object? sender, NotificationEventArgs e)
        {
            // Only the removal of the exact guid this form requested clears it; updates and other
            // removals leave it set.
            if (_newPopupGuid != null && e.IsRemoved && _newPopupGuid == e.OldGuid)
            {
                _newPopupGuid = null;
            }
        }

        private ITitanNotification? GetTitanNotificationPlugin()
        {
            var iocContainer = IocContainer.GetTitanNotificationDependencies();
            // A null container or service gives null rather than throwing.
            return iocContainer?.GetService<INotificationService>()?.GetTitanNotificationService();
        }

        private void NoiseForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (_lastMove != e.Location)
            {
                ShowPopup();
                _lastMove = e.Location;
            }
        }

        private void NoiseForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            ShowPopup();
        }

        public async Task ClosePopupAsync()
        {
            try
            {
                // Skips the service lookup when neither entry is set.
                if (_updOsDsDictionary["OdNotification"] != Guid.Empty || _updOsDsDictionary["OdSnooze"] != Guid.Empty)
                {
                    if (_titanNotification is null)
                    {
                        _titanNotification = GetTitanNotificationPlugin();
                    }

                    // Each entry is checked separately, so one set entry is removed even when the
                    // other is Guid.Empty.
                    if (_titanNotification is not null && _updOsDsDictionary["OdNotification"] != Guid.Empty)
                    {
                        await _titanNotification.RemoveCustomPopup(new Guid("{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}"), _updOsDsDictionary["OdNotification"], string.Empty, System.Threading.CancellationToken.None);
                    }
                    if (_titanNotification is not null && _updOsDsDictionary["OdSnooze"] != Guid.Empty)
                    {
                        await _titanNotification.RemoveCustomPopup(new Guid("{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}"), _updOsDsDictionary["OdSnooze"], string.Empty, System.Threading.CancellationToken.None);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the Escape handler still closes the form
                // afterwards.
                _log?.Error($"SystrayPopupPlugin - NoiseForm - : Error occurred in  - NoiseForm_FormClosing", ex.ToString());
            }
        }
    }
}

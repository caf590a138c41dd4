/*
 * Puts a Windows Forms tray icon with a context menu in the notification area and routes its
 * actions to a thick-client executable. Menu items go into sections divided by separators, found
 * by counting separators up from the bottom of the menu, and repeated item texts are ignored.
 * Opening the thick client, from the menu or a left click, goes through BelvedorAppHelper with the
 * plugin manager. Exit closes that process, hides the icon and shuts down the WPF application on
 * its dispatcher. The icon is rebuilt at the system small-icon size whenever display settings
 * change, and Dispose removes the event subscriptions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using Microsoft.Win32;
using BELVEDOR.Common;
using BELVEDOR.Resources;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.SystrayCore
{ 
    public sealed class SystrayConsole : ISystrayConsole, IDisposable
    {
        private readonly IPluginManager _pluginManager;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly string _applicationName;
        private readonly ILog _log;
        private const string ThickClientApplication = "ThickClient";
        private const string SysTrayProcessName = "SysTray";
        /// <summary>
        /// Absolute path, or null when no thick-client details were passed; null turns off the open
        /// item, the click action and closing the process on exit.
        /// </summary>
        private readonly string _belvedorThickClientProcessFullPath;
        private bool _isDoubleClickActionRequired;

        private NotifyIcon NotifyIcon { get; set; }

        public string WindowTitle { get; set; }

        /// <summary>
        /// Created with the instance; Dispose sets it to null and AddSystrayIcon creates it again.
        /// </summary>
        private ContextMenuStrip ContextMenuStripControl { get; set; } = new ContextMenuStrip();

        public SystrayConsole(IPluginManager pluginManager, ILogFactory logFactory,
            IDispatcherWrapper dispatcherWrapper, IThickClientDetails thickClientDetails = null)
        {
            Requires.NotNull(pluginManager, nameof(pluginManager));
            Requires.NotNull(dispatcherWrapper, nameof(dispatcherWrapper));

            _pluginManager = pluginManager;
            _dispatcherWrapper = dispatcherWrapper;
            _log = logFactory.CreateLogger("SysCon", typeof(SystrayConsole));

            if (thickClientDetails != null)
            {
                // GetFullPath resolves a relative path against the current directory at
                // construction time, so later directory changes do not move it.
                _belvedorThickClientProcessFullPath = System.IO.Path.GetFullPath(thickClientDetails.ThickClientFullPath);
                _log?.Info($"{ThickClientApplication} application full path - {_belvedorThickClientProcessFullPath}");
            }

            // Null when LocalizationManager.Instance or its resource manager is unset;
            // string.Format then puts an empty string into the title.
            _applicationName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName");

            WindowTitle = string.Format(BELVEDOR.Resources.Resources.SYTANIX_APP_SYSTRAY_HEADER, _applicationName);

            _log?.Info($"{nameof(SystrayConsole)} - Constructed");
        }

        /// <summary>
        /// Blank or whitespace text throws ArgumentNullException. The item is built and its click
        /// handler attached before the menu checks, so it is returned even when it is not placed:
        /// when there is no menu, or when an item with the same text, ignoring case, is already
        /// there.
        /// </summary>
        public ToolStripMenuItem AddTrayMenuItem(string menuItemText, ConsoleTrayMenuSection menuSection, EventHandler clickEvent)
        {
            if (string.IsNullOrWhiteSpace(menuItemText))
            {
                throw new ArgumentNullException(nameof(menuItemText));
            }

            if (clickEvent == null)
            {
                throw new ArgumentNullException(nameof(clickEvent));
            }

            var newMenuItem = new ToolStripMenuItem(menuItemText);
            newMenuItem.Click += clickEvent;

            if (ContextMenuStripControl == null)
            {
                _log?.Error("Systray Icon or its Context menu is not initialized");
                return newMenuItem;
            }

            if (ItemExists(ContextMenuStripControl, menuItemText))
            {
                _log?.Info($"Menu item with text {menuItemText} already exists");
                return newMenuItem;
            }

            // Number of separators to pass, scanning from the bottom, before inserting: BaseSection
            // skips one, CloseSection none, other sections two. The item goes right after the
            // separator that ends the scan.
            var separatorCount = menuSection is ConsoleTrayMenuSection.BaseSection ? 1 :
                menuSection is ConsoleTrayMenuSection.CloseSection ? 0 : 2;
            // Example with the menu [A, Sep, B, Sep, Exit]. CloseSection stops at the separator at
            // index 3 and inserts at 4, just above Exit. BaseSection passes index 3, stops at
            // index 1 and inserts at 2, before B. Any other section runs out of separators, so the
            // index ends at -1.
            var currSepCount = separatorCount;
            var separatorIndex = ContextMenuStripControl.Items.Count - 1;
            for (; separatorIndex >= 0; separatorIndex--)
            {
                if (ContextMenuStripControl.Items[separatorIndex] is ToolStripSeparator)
                {
                    if (--currSepCount < 0)
                    {
                        break;
                    }
                }
            }

            if (separatorIndex >= 0)
            {
                ContextMenuStripControl.Items.Insert(separatorIndex + 1, newMenuItem);
            }
            else
            {
                // With too few separators the item goes to the top with a new separator under it,
                // giving [New, Sep, A, ...] in the example above; the item is inserted second so
                // it lands above the separator.
                ContextMenuStripControl.Items.Insert(0, new ToolStripSeparator());
                ContextMenuStripControl.Items.Insert(0, newMenuItem);
            }

            _log?.Info($"AddTrayMenuItem: Menu item with text {menuItemText} added to the Systray context menu");
            return newMenuItem;
        }

        /// <summary>
        /// Returns at once if the icon already exists, so a repeat call adds neither a second icon
        /// nor second event handlers.
        /// </summary>
        public void AddSystrayIcon()
        {
            if (NotifyIcon != null)
            {
                return;
            }
            var toolTip = string.Format(BELVEDOR.Resources.Resources.TORRITIX_SYTANIX, _applicationName);

            // Needed after Dispose, which leaves the menu null.
            ContextMenuStripControl ??= new ContextMenuStrip();

            NotifyIcon = new NotifyIcon
            {
                Text = toolTip,
                Visible = true,
                ContextMenuStrip = ContextMenuStripControl
            };

            // Setting the icon on NotifyIcon object
            UpdateNotifyIcon();

            // Watching for display settings to be changed
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            NotifyIcon.MouseDown += NotifyIcon_MouseDown;
        }

        /// <summary>
        /// Returns null and adds nothing when no thick-client path is known; otherwise the item
        /// goes into BaseSection.
        /// </summary>
        public ToolStripMenuItem AddOpenConsoleMenuItem()
        {
            if (string.IsNullOrWhiteSpace(_belvedorThickClientProcessFullPath))
            {
                return null;
            }

            return AddTrayMenuItem(string.Format(BELVEDOR.Resources.Resources.OPEN_SYTANIX_THICKCLIENT, _applicationName),
                ConsoleTrayMenuSection.BaseSection, OnOpenThickClientClick);
        }

        /// <summary>
        /// Always returns true; the flag takes effect in NotifyIcon_MouseDown only when a
        /// thick-client path is also set.
        /// </summary>
        public bool AddShowThickClientOnDoubleClick()
        {
            _isDoubleClickActionRequired = true;
            return true;
        }

        public ToolStripMenuItem AddExitMenuItem()
        {
            return AddTrayMenuItem(BELVEDOR.Resources.Resources.EXIT, ConsoleTrayMenuSection.CloseSection, OnExitClick);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acts on each left-button press, not only on double clicks, once the flag and path are
        /// set; a right click is left to the NotifyIcon to show the context menu.
        /// </summary>
        private void NotifyIcon_MouseDown(object sender, MouseEventArgs e)
        {
            if (_isDoubleClickActionRequired && e.Button == MouseButtons.Left && !string.IsNullOrWhiteSpace(_belvedorThickClientProcessFullPath))
            {
                OnOpenThickClientClick(sender, e);
            }
        }

        private void OnExitClick(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_belvedorThickClientProcessFullPath))
                {
                    BelvedorAppHelper.CloseProcessAsync(_belvedorThickClientProcessFullPath, string.Format(BELVEDOR.Resources.Resources.SYTANIX_APP_THICKCLIENT_CONSOLE_WINDOWTEXT, _applicationName), _log);
                }

                // The icon is hidden before shutdown so it leaves the tray at once.
                if (NotifyIcon != null)
                {
                    NotifyIcon.Visible = false;
                }
                _log?.Info("Closing SysTray..");
                // Application.Shutdown has to run on the WPF application's thread, which the
                // dispatcher wrapper provides; an exception from any step is logged and not
                // rethrown.
                _dispatcherWrapper.Invoke(() =>
                {
                   System.Windows.Application.Current.Shutdown();
                });
            }
            catch (ArgumentNullException exception)
            {
                _log?.Error(exception, $"{nameof(OnExitClick)} - Please make sure to pass correct parameters.");
            }
            catch (Exception exception)
            {
                _log?.Error(exception, $"exception while closing the application process - {exception.Message}");
            }
        }

        private void OnOpenThickClientClick(object sender, EventArgs e)
        {
            OpenThickClient();
        }

        /// <summary>
        /// Checks the path again, so a menu click without a path does nothing. A false result from
        /// ValidateAndStartAppProcess is only logged, and exceptions are logged instead of thrown.
        /// </summary>
        private void OpenThickClient()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_belvedorThickClientProcessFullPath))
                {
                    return;
                }
                
                var startSuccess = BelvedorAppHelper.ValidateAndStartAppProcess(_belvedorThickClientProcessFullPath, _pluginManager, _log);

                if (!startSuccess)
                {
                    _log?.Info("ThickClient didn't start properly, please go through logs to identify the reason");
                }
            }
            catch (ArgumentNullException exception)
            {
                _log?.Error(exception, $"{nameof(OnOpenThickClientClick)} - Please make sure to pass correct parameters.");
            }
            catch (Exception exception)
            {
                _log?.Error(exception, $"exception starting user process - {exception.Message}");
            }
        }

        private void UpdateNotifyIcon()
        {
            if (NotifyIcon == null)
            {
                return;
            }

            // The old handle is released before it is replaced, since each display change creates
            // a new Icon.
            NotifyIcon.Icon?.Dispose();

            Icon icon = Resources.SytaNix_Blue;

            // A SystrayIcon object in the shared resource manager overrides the built-in icon; it
            // must be an Icon or the cast throws.
            var resourceIcon = LocalizationManager.Instance?.ResourceManager?.GetObject("SystrayIcon");
            if (resourceIcon != null)
            {
                icon = (Icon) resourceIcon;
            }

            _log?.Info($"The Small Icon size: H {SystemInformation.SmallIconSize.Height},W {SystemInformation.SmallIconSize.Width}");

            // The Icon(Icon, Size) constructor takes the image in the source icon closest to the
            // system small-icon size, which follows the DPI.
            NotifyIcon.Icon = new Icon(icon, SystemInformation.SmallIconSize);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Per monitor DPI change, updating icon accordingly
            UpdateNotifyIcon();
        }

        /// <summary>
        /// Only top-level ToolStripMenuItem entries are compared, ignoring case, so "Exit" and
        /// "EXIT" count as the same item; submenus are not searched.
        /// </summary>
        private static bool ItemExists(ContextMenuStrip contextMenu, string itemText)
        {
            // Scanning all items from end (most recently added) to find menu item
            for (var i = contextMenu.Items.Count - 1; i >= 0; i--)
            {
                if (contextMenu.Items[i] is ToolStripMenuItem menuItem && string.Equals(menuItem.Text, itemText, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private bool disposedValue = false;
        /// <summary>
        /// Runs once. It removes the handler from the static DisplaySettingsChanged event, which
        /// would otherwise keep this object reachable, hides the icon before disposing it, and sets
        /// both the icon and the menu to null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // release managed resources here
                    SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                    if (NotifyIcon != null)
                    {
                        NotifyIcon.MouseDown -= NotifyIcon_MouseDown;
                        NotifyIcon.Icon?.Dispose();
                        NotifyIcon.Visible = false;
                        NotifyIcon.Dispose();
                        NotifyIcon = null;
                    }

                    if (ContextMenuStripControl != null)
                    {
                        ContextMenuStripControl.Dispose();
                        ContextMenuStripControl = null;
                    }
                }

                disposedValue = true;
            }
        }
    }
}

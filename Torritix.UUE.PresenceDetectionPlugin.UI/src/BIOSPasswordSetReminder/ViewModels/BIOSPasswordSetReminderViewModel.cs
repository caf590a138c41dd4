using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.ViewModels
{
    /// <summary>
    /// BIOS Password Set Reminder view model
    /// </summary>
    public class BIOSPasswordSetReminderViewModel : IBIOSPasswordSetReminderViewModel
    {
        /// <summary>
        /// Show plugin manager allows us to hide the plugin
        /// </summary>
        private readonly IShowPluginManager _showPluginManager;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="showPluginManager"></param>
        /// <param name="log"></param>
        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public BIOSPasswordSetReminderViewModel(IShowPluginManager showPluginManager, ILog log)
        {
            // The logger may be null. Every log call below uses ?. so that a null logger is
            // tolerated.
            _log = log;
            _log?.Info("PresenceDetectionPlugin - BIOSPasswordSetReminderViewModel - Constructor - Enter");

            // The plugin manager is required because the OK command depends on it. A null value
            // fails here at construction, not later on click.
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            // The command is built only after the manager check, so clicking it never finds a null
            // _showPluginManager.
            OkButtonCommand = new RelayCommand(OnOkButtonClick);

            _log?.Info("PresenceDetectionPlugin - BIOSPasswordSetReminderViewModel - Constructor - Exit");
        }

        /// <summary>
        /// This command is used to handle clicking on the Ok button
        /// </summary>
        public IRelayCommand OkButtonCommand { get; set; }

        /// <summary>
        /// This method is called when the Ok button is clicked
        /// </summary>
        [Obsolete]
        [ExcludeFromCodeCoverage]
        private void OnOkButtonClick()
        {
            // Dismissing the reminder hides the takeover plugin; nothing is persisted here, so the
            // reminder's own state is left unchanged.
            _showPluginManager.HideTakeoverPlugin();
        }
    }
}

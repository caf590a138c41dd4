using System.Windows.Input;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// The console's gear (settings) menu.
    /// </summary>
    public interface IGearMenu
    {
        /// <summary>
        /// Adds <paramref name="item"/> at <paramref name="position"/> (0 first).
        /// </summary>
        void AddGearMenuItem(GearMenuItem item, int position);

        /// <summary>
        /// The items of the menu, in menu order.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<GearMenuItem> GearMenuItems { get; }
    }

    /// <summary>
    /// An entry of the gear menu: its text, the command it runs, and the id test tools find it by.
    /// </summary>
    public class GearMenuItem
    {
        public GearMenuItem(string header, ICommand command, string automationId)
        {
            Header = header;
            Command = command;
            AutomationId = automationId;
        }

        public string Header { get; }

        public ICommand Command { get; }

        public string AutomationId { get; }
    }
}

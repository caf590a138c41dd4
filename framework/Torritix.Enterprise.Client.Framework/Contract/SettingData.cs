namespace Torritix.Enterprise.Client.Framework.Contract.Monitor
{
    /// <summary>
    /// A setting's value a page pushes to the monitor (under a parent name), with where it came from and how it shows.
    /// </summary>
    public partial class SettingData
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public SettingSource Source { get; set; }

        public bool Locked { get; set; }

        public bool Visible { get; set; }
    }

    /// <summary>
    /// Where a pushed setting's value came from.
    /// </summary>
    public enum SettingSource
    {
        System,
        Local,
        Service,
        Persistant,
        UWP,
        DisplayTile,
        User,
        CommandCenter,
        UIApp,
    }
}

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface
{
    /// <summary>
    /// The battery BIOS calls BatteryController makes, for one battery.
    /// </summary>
    public interface IBiosInterface
    {
        bool Initialize();

        void Uninitalize();

        bool BatteryCheckForAnalytics();

        byte[] BatteryGetAnalyticsInfo();

        string Location();

        string BatteryEPPID();
    }

    public interface IBiosBatteryInterface
    {
        void Initalize();

        void Uninitalize();

        bool BatteryCheckForAnalytics(byte locBatt);

        byte[] BatteryGetAnalyticsInfo(byte locBatt);
    }
}

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
    public interface IBatteryController
    {
        bool Initialize();

        void Uninitialize();

        bool BatteryExisted();

        bool BmuSupported();

        string[] GetLatestDiffTables();

        bool SetLatestDiffTables(object value);

        bool SetOldTable5Data(object value);

        string GetOldTable5Data();

        bool SetTable5Data(object value);

        string GetTable5Data();

        bool SetBMUData(object value);

        string GetBMUData();

        string GetBatman3Version();

        bool SetBatteryFailure();

        string GetEPPID();

        bool SetEPPID(object value);

        bool SetBMUDataTableDiffs(object value);

        string[] GetBMUDataTableDiffs();

        string GetRawBmuData();
    }

    public interface ISystemInfo
    {
        bool CanContainBattery();
    }
}

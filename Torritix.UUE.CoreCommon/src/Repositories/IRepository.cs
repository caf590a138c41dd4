/*
 * Generic settings access by name, plus typed configuration limited to IContract types; the lock
 * and read-only checks return bool?, so callers must handle null as well.
 */
namespace Torritix.UUE.CoreCommon.Repositories;

using Torritix.Enterprise.Client.Framework.Contract;

public interface IRepository
{
    T GetSettingsValue<T>(string settingName);
    bool SetSettingsValue<T>(string settingName, T value);
    bool? IsSettingsLocked(string settingName);
    bool? IsSettingsReadOnly(string settingName);
    string[] GetSettingsAvailableValues(string settingName);

    T GetConfiguration<T>() where T : IContract;

    string GetAllSettings(string pluginName);
    void ResetConfiguration();
}

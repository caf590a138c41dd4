using Torritix.Enterprise.Client.Framework.Contract.Monitor;

namespace Torritix.UUE.CoreCommon.Monitor.Interfaces;

/// <summary>
/// Every method reports success as a bool instead of throwing, so callers must check the result.
/// </summary>
public interface IMonitorRepository
{
    /// <summary>
    /// Sends Setting Data to Data Center.
    /// </summary>
    /// <param name="settingData">Setting data to sent.</param>
    /// <param name="parentName">Parent plug-in name. Verifies current plugin's name automatically, if parent name was not provided.</param>
    /// <returns>'True' if save to data center server completed successfully, otherwise - 'False'.</returns>
    bool PushSettingData(SettingData settingData, string parentName = "");

    /// <summary>
    /// Removes setting from what is recorded in monitoring.
    /// </summary>
    /// <param name="name">Name of setting data to remove.</param>
    /// <returns>'True' if remove to data center server completed successfully, otherwise - 'False'.</returns>
    bool RemoveSettingData(string name);

    /// <summary>
    /// Sends UI Event Data to the data center.
    /// </summary>
    /// <param name="uiEventData">Ui Event data to sent.</param>
    /// <returns>'True' if save to data center server completed successfully, otherwise - 'False'.</returns>
    bool PushUiEventData(UiEventData uiEventData);
}

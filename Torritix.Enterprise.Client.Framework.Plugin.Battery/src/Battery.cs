/*
 * Provides the battery plugin that the agent loads, starts and activates. On start it binds the
 * PersistentSettings store to a Battery.cfg XML file. On activation it runs CheckDependencies: a
 * chassis check through ISystemInfo, then the battery, BMU and BIOS-interface checks through
 * IBatteryController. The first failed check sets PluginStateInfo and stops the chain.
 * Deactivation releases the controller's BIOS interface and detaches the settings-change handlers
 * that activation attached. PersistentSettings must already be configured by OnStart when
 * CheckDependencies reads it.
 */
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Battery;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Torritix.Enterprise.Client.Framework.Settings;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
  [PluginInfo("D7880DA4-F938-4474-85E2-51D699494236", "Battery", Version = "1.0", Description = "Battery Plugin.")]
  public sealed class Battery : Plugin<Battery>, IBattery, IContract
  {
    private static readonly ILog _Logger = LogManager.GetLogger(typeof (Battery));
    private readonly IBatteryController _BatteryController;
    private readonly ISystemInfo _SystemInfo;

    /// <summary>
    /// Uses the process-wide BatteryController singleton and a new SystemInfo.
    /// </summary>
    public Battery(IAgent agent)
      : this(agent, BatteryController.Instance, new SystemInfo())
    {
    }

    /// <summary>
    /// Lets a caller supply its own controller and system info. Neither is null-checked here, so a
    /// null fails only later, in CheckDependencies or OnDeactivate.
    /// </summary>
    public Battery(IAgent agent, IBatteryController batteryController, ISystemInfo systemInfo)
      : base(agent)
    {
      this._BatteryController = batteryController;
      this._SystemInfo = systemInfo;
    }

    protected override void OnStart()
    {
      // Must run before anything reads PersistentSettings, because CheckDependencies and the
      // controller's diff pass both read it.
      Battery.ConfigurePersistentSettingsFile();
    }

    protected override void OnStop()
    {
    }

    protected override void OnActivate()
    {
      // The result is ignored, because a failed check reports itself only through PluginStateInfo.
      // The handlers below are attached whether or not the checks pass.
      this.CheckDependencies();
      this.PluginSettings.ValueChanging += new EventHandler<ValueChangingEventArgs>(this.PluginSettings_ValueChanging);
      this.PluginSettings.ValueChanged += new EventHandler<ValueChangedEventArgs>(this.PluginSettings_ValueChanged);
    }

    protected override void OnDeactivate()
    {
      // Releases the BIOS interface held by the controller. With the default constructor that
      // controller is the shared singleton.
      this._BatteryController.Uninitialize();
      // Removing with a new delegate works because delegates compare equal by target and method.
      this.PluginSettings.ValueChanging -= new EventHandler<ValueChangingEventArgs>(this.PluginSettings_ValueChanging);
      this.PluginSettings.ValueChanged -= new EventHandler<ValueChangedEventArgs>(this.PluginSettings_ValueChanged);
    }

    protected override IConfigurationHandler CreateConfigurationHandler()
    {
      // PeriodicScanDayInterval and any other plugin configuration come from BatteryConfig through
      // this handler.
      return new ConfigurationHandler<BatteryConfig>();
    }

    protected override SettingsRequestHandler[] CreateSettingsHandler()
    {
      return new SettingsRequestHandler[1]
      {
        new ProxySettingsHandler(ProxySettings.ItemArray, null)
      };
    }

    private void PluginSettings_ValueChanging(object sender, ValueChangingEventArgs e)
    {
    }

    private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
    {
    }

    /// <summary>
    /// Runs the checks in a fixed order: chassis, battery presence, BMU diagnostics, then BIOS
    /// interface. It returns false at the first failure after setting a hard or soft dependency
    /// failure. On success it returns true without touching PluginStateInfo.
    /// </summary>
    public bool CheckDependencies()
    {
      DateTime utcNow = DateTime.UtcNow;
      ErrorData errorData = new ErrorData();
      errorData.Count = 1;
      errorData.FirstTime = utcNow;
      errorData.LastTime = utcNow;
      if (!this._SystemInfo.CanContainBattery())
      {
        Battery._Logger.Info("Battery: Unsupported chassis type");
        // A chassis that cannot hold a battery is a hard failure. A missing battery or missing BMU
        // support below is only a soft failure.
        this.PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.UnsupportedBios);
        return false;
      }
      if (!this._BatteryController.BatteryExisted())
      {
        Battery._Logger.Info("Battery: Unable to find battery");
        this.PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.Unsupported);
        return false;
      }
      if (!this._BatteryController.BmuSupported())
      {
        Battery._Logger.Info("Battery: BMU diags interface not supported.");
        this.PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.Unsupported);
        return false;
      }
      // When no table 1 data has been stored yet, one diff pass runs here so the LastBMUTable
      // settings get a baseline. Its returned diffs are discarded.
      if ((string) PersistentSettings.LastBMUTable1Data == string.Empty)
        this._BatteryController.GetBMUDataTableDiffs();
      if (this._BatteryController.Initialize())
        return true;
      Battery._Logger.Info("Battery: Unable to initialize battery BIOS interface");
      // Only reached when the earlier checks passed but the BIOS interface could not be
      // initialized.
      this.PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.InvalidData);
      return false;
    }

    /// <summary>
    /// The first attempt keeps any existing Battery.cfg. If configuring throws, the file is deleted
    /// and configuration runs once more on a fresh file. An exception from that second attempt is
    /// not caught and reaches the caller of OnStart.
    /// </summary>
    internal static void ConfigurePersistentSettingsFile()
    {
      try
      {
        Battery.ConfigureFile(false);
      }
      catch (Exception ex)
      {
        Battery._Logger.Error("ConfigurePersistentSettingsFile: Exception: ", ex);
        Battery.ConfigureFile(true);
      }
    }

    internal static void ConfigureFile(bool deleteFile)
    {
      string localPathName = ApplicationData.GetLocalPathName("Battery.cfg");
      if (deleteFile)
        System.IO.File.Delete(localPathName);
      Torritix.Obviria.Configuration.Storage.XmlFileStorage storage = new Torritix.Obviria.Configuration.Storage.XmlFileStorage(localPathName);
      // Binds every PersistentSettings property to a FirstReadLastWriteSelector over this single
      // XML storage.
      Torritix.Obviria.Configuration.ConfigManager.Configure(typeof (PersistentSettings), new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[1]
      {
        storage
      }), true);
      Battery._Logger.Info("Persistent settings file configured.");
    }
  }
}

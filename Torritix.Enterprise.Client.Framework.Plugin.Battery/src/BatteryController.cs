/*
 * Provides the BIOS and WMI access behind the battery plugin, and compares BMU data between reads.
 * Presence checks use the Windows Forms power status, and BMU support uses a WMI diagnostics
 * namespace. Hardware calls go through a lazily created BiosInterface. GetRawBmuData reads the
 * analytics dump as hex at most once per PeriodicScanDayInterval and otherwise returns the cached
 * copy. GetBMUDataTableDiffs feeds that dump, or a test-mode file, with the previous eight tables
 * into BmuDataTransform. It then persists the new tables and diffs to PersistentSettings. State is
 * shared through static PersistentSettings and static locks.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface;
using Torritix.Enterprise.Client.Framework.Plugin.Battery.BmuDataProcessing;
using Torritix.Enterprise.Client.Framework.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
  public class BatteryController : IBatteryController
  {
    /// <summary>
    /// Null until InitializeBatteryBiosInterface creates it. It is set back to null when Initialize
    /// catches an exception, so the next call builds a new interface.
    /// </summary>
    public IBiosInterface _Battery;
    private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof (Battery));
    /// <summary>
    /// _Locker guards the whole diff pass, and _BMULocker guards the raw read. The diff pass takes
    /// _Locker and then, through GetRawBmuData, _BMULocker. Any new code holding both must take
    /// them in that order.
    /// </summary>
    private static readonly object _Locker = new object();
    private static readonly object _BMULocker = new object();
    /// <summary>
    /// Holds the test-file pattern chosen on the first test-mode call. It is kept for the lifetime
    /// of the instance.
    /// </summary>
    private string fileToUseThisSession = string.Empty;
    /// <summary>
    /// Lazy&lt;T&gt; creates the single instance thread-safely on the first access to Instance.
    /// </summary>
    private static Lazy<BatteryController> Lazy { get; } = new Lazy<BatteryController>(() => new BatteryController());

    [ExcludeFromCodeCoverage]
    public static BatteryController Instance => BatteryController.Lazy.Value;

    /// <summary>
    /// Never throws. An exception is logged and clears _Battery so a later call can retry from
    /// scratch.
    /// </summary>
    public bool Initialize()
    {
      try
      {
        return this.InitializeBatteryBiosInterface();
      }
      catch (Exception ex)
      {
        this._Battery = null;
        BatteryController._Logger.Error("Initialize: Failed to initialize Battery IO commands", ex);
      }
      return false;
    }

    /// <summary>
    /// Does nothing when no interface was created. Failures are logged and not rethrown.
    /// </summary>
    public void Uninitialize()
    {
      try
      {
        if (this._Battery == null)
          return;
        this._Battery.Uninitalize();
      }
      catch (Exception ex)
      {
        BatteryController._Logger.Error("Uninitialize: Failed to Uninitialize Battery IO commands", ex);
      }
    }

    /// <summary>
    /// Reads the power status that Windows Forms exposes. For example, Charging or High returns
    /// true, while NoSystemBattery, Unknown or any exception returns false.
    /// </summary>
    public bool BatteryExisted()
    {
      try
      {
        BatteryChargeStatus batteryChargeStatus = SystemInformation.PowerStatus.BatteryChargeStatus;
        if (batteryChargeStatus == BatteryChargeStatus.NoSystemBattery)
        {
          BatteryController._Logger.Warn("No system battery exists on current machine");
          return false;
        }
        if (batteryChargeStatus == BatteryChargeStatus.Unknown)
        {
          BatteryController._Logger.Warn("Unknown battery status");
          return false;
        }
        BatteryController._Logger.Info(string.Format("Battery is currently in charging status: {0}", (object) batteryChargeStatus));
        return true;
      }
      catch (Exception ex)
      {
        BatteryController._Logger.Error("BatteryController BatteryExisted: Exception: ", ex);
        return false;
      }
    }

    /// <summary>
    /// Connects to the WMI diagnostics namespace with packet privacy and impersonation. It reports
    /// support only when LegacyDiags has exactly one instance, so zero or two instances give false.
    /// Connection or query failures are logged at debug level and give false.
    /// </summary>
    public bool BmuSupported()
    {
      try
      {
        ObjectGetOptions options = new ObjectGetOptions()
        {
          Context = null,
          Timeout = TimeSpan.MaxValue,
          UseAmendedQualifiers = false
        };
        ConnectionOptions connParams = new ConnectionOptions()
        {
          Authentication = AuthenticationLevel.PacketPrivacy,
          Impersonation = ImpersonationLevel.Impersonate
        };
        ManagementScope managementScope = new ManagementScope("root\\dcim\\sysman\\diagnostics", connParams);
        managementScope.Connect();
        return new ManagementClass(managementScope, new ManagementPath("LegacyDiags"), options).GetInstances().Count == 1;
      }
      catch (Exception ex)
      {
        BatteryController._Logger.Debug("BmuSupported: Failed to check for diagnostic namespace in WMI provider.", ex);
        return false;
      }
    }

    /// <summary>
    /// Runs a full diff pass, so this call may also read hardware and rewrite the stored tables.
    /// </summary>
    public string[] GetLatestDiffTables()
    {
      return this.GetBMUDataTableDiffs();
    }

    public bool SetLatestDiffTables(object value)
    {
      BatteryController._Logger.Info("BatteryController.SetLatestDiffTables not implemented");
      return false;
    }

    public bool SetOldTable5Data(object value)
    {
      BatteryController._Logger.Info("BatteryController.SetOldTable5Data not implemented");
      return false;
    }

    /// <summary>
    /// This getter and GetTable5Data return stored settings without touching hardware. After a diff
    /// pass they give the previous and the latest table 5.
    /// </summary>
    public string GetOldTable5Data()
    {
      return (string) PersistentSettings.OldTable5Data;
    }

    public bool SetTable5Data(object value)
    {
      BatteryController._Logger.Info("BatteryController.SetOldTable5Data not implemented");
      return false;
    }

    public string GetTable5Data()
    {
      return (string) PersistentSettings.LastBMUTable5Data;
    }

    public bool SetBMUData(object value)
    {
      BatteryController._Logger.Info("BatteryController.SetBMUData not implemented");
      return false;
    }

    /// <summary>
    /// Goes through the interval cache, so within the interval this returns the stored dump.
    /// </summary>
    public string GetBMUData()
    {
      return this.GetRawBmuData();
    }

    public string GetBatman3Version()
    {
      return (string) PersistentSettings.Batman3Version;
    }

    public bool SetBatteryFailure()
    {
      BatteryController._Logger.Info("BatteryController.SetBatteryFailure not implemented");
      return false;
    }

    /// <summary>
    /// Creates the BIOS interface on demand. It returns an empty string when that fails or when
    /// reading throws.
    /// </summary>
    public string GetEPPID()
    {
      try
      {
        return this.InitializeBatteryBiosInterface() ? this._Battery?.BatteryEPPID() : string.Empty;
      }
      catch (Exception ex)
      {
        BatteryController._Logger.Error("BatteryController GetEPPID: Exception: ", ex);
      }
      return string.Empty;
    }

    public bool SetEPPID(object value)
    {
      BatteryController._Logger.Info("BatteryController.SetEPPID not implemented");
      return false;
    }

    public bool SetBMUDataTableDiffs(object value)
    {
      BatteryController._Logger.Info("BatteryController.GetBMUDataTableDiffs not implemented");
      return false;
    }

    /// <summary>
    /// Returns the eight table diffs, or null when none are stored and no new ones are produced.
    /// </summary>
    public string[] GetBMUDataTableDiffs()
    {
      string[] tableDiffs = null;
      // Stored diffs are loaded first so that an unchanged or empty dump returns the previous
      // result. An empty table 1 diff counts as nothing stored.
      if ((string) PersistentSettings.BMUTable1Diffs != "")
        tableDiffs = new string[8]
        {
          (string) PersistentSettings.BMUTable1Diffs,
          (string) PersistentSettings.BMUTable2Diffs,
          (string) PersistentSettings.BMUTable3aDiffs,
          (string) PersistentSettings.BMUTable3bDiffs,
          (string) PersistentSettings.BMUTable4aDiffs,
          (string) PersistentSettings.BMUTable4bDiffs,
          (string) PersistentSettings.BMUTable5Diffs,
          (string) PersistentSettings.BMUTable6Diffs
        };
      lock (BatteryController._Locker)
      {
        List<string> tableData = null;
        string[] lastTableData = new string[8]
        {
          (string) PersistentSettings.LastBMUTable1Data,
          (string) PersistentSettings.LastBMUTable2Data,
          (string) PersistentSettings.LastBMUTable3aData,
          (string) PersistentSettings.LastBMUTable3bData,
          (string) PersistentSettings.LastBMUTable4aData,
          (string) PersistentSettings.LastBMUTable4bData,
          (string) PersistentSettings.LastBMUTable5Data,
          (string) PersistentSettings.LastBMUTable6Data
        };
        string bmuData;
        // A non-empty test-mode file replaces the hardware read.
        if ((bmuData = this.CheckForTestMode()) == string.Empty)
          bmuData = this.GetRawBmuData();
        if (bmuData == (string) PersistentSettings.LastBMUDataProcessed || bmuData == string.Empty)
          return tableDiffs;
        // Recorded before the transform runs, so the same dump is never processed twice, even if a
        // later step throws.
        PersistentSettings.LastBMUDataProcessed = (Torritix.Obviria.Configuration.ConfigValue<string>) bmuData;
        List<string> newTableDiffs = new List<string>();
        // Passes the new dump and the previous eight tables, and receives the new tables and diffs
        // through the out parameters.
        BmuDataTransform.GetTableDiffs(bmuData, lastTableData.ToList<string>(), out tableData, out newTableDiffs);
        if (newTableDiffs != null)
          tableDiffs = newTableDiffs.ToArray();
        // The writes below expect at least eight entries in the same order as lastTableData. Fewer
        // entries throw out of this method.
        if (tableData != null)
        {
          // The outgoing table 5 is saved first, because the next line overwrites it.
          PersistentSettings.OldTable5Data = PersistentSettings.LastBMUTable5Data;
          PersistentSettings.LastBMUTable1Data = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[0];
          PersistentSettings.LastBMUTable2Data = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[1];
          PersistentSettings.LastBMUTable3aData = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[2];
          PersistentSettings.LastBMUTable3bData = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[3];
          PersistentSettings.LastBMUTable4aData = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[4];
          PersistentSettings.LastBMUTable4bData = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[5];
          PersistentSettings.LastBMUTable5Data = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[6];
          PersistentSettings.LastBMUTable6Data = (Torritix.Obviria.Configuration.ConfigValue<string>) tableData[7];
        }
        // When no diffs were stored and the transform returned none, nothing is written and null
        // is returned.
        if (tableDiffs != null)
        {
          PersistentSettings.BMUTable1Diffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[0];
          PersistentSettings.BMUTable2Diffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[1];
          PersistentSettings.BMUTable3aDiffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[2];
          PersistentSettings.BMUTable3bDiffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[3];
          PersistentSettings.BMUTable4aDiffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[4];
          PersistentSettings.BMUTable4bDiffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[5];
          PersistentSettings.BMUTable5Diffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[6];
          PersistentSettings.BMUTable6Diffs = (Torritix.Obviria.Configuration.ConfigValue<string>) tableDiffs[7];
        }
      }
      return tableDiffs;
    }

    /// <summary>
    /// Returns the cached dump until PeriodicScanDayInterval days have passed since the last read.
    /// After that it reads the analytics bytes from the BIOS interface. Any exception is logged and
    /// gives an empty string.
    /// </summary>
    public string GetRawBmuData()
    {
      string rawBmuData = string.Empty;
      lock (BatteryController._BMULocker)
      {
        try
        {
          // Example: a read stamps today's date. With the default interval of 7, calls before
          // midnight seven days later return LastRawBMUData.
          if (DateTime.Now < ((DateTime) PersistentSettings.LastBmuReadTime).AddDays((double) (int) BatteryConfig.PeriodicScanDayInterval))
            return (string) PersistentSettings.LastRawBMUData;
          // Stamped before the hardware read, so a failed or empty read also waits a full
          // interval. In that case an empty string is returned, not the old cache.
          PersistentSettings.LastBmuReadTime = (Torritix.Obviria.Configuration.ConfigValue<DateTime>) DateTime.Today;
          if (!this.InitializeBatteryBiosInterface())
            return string.Empty;
          if (this._Battery.BatteryCheckForAnalytics())
          {
            byte[] analyticsInfo = this._Battery.BatteryGetAnalyticsInfo();
            if (analyticsInfo != null && analyticsInfo.Length != 0)
            {
              StringBuilder stringBuilder = new StringBuilder();
              for (int index = 0; index < analyticsInfo.Length; ++index)
              {
                // Each byte becomes two uppercase hex digits and a space. For example, bytes 0x0A
                // and 0xFF become "0A FF ", with a trailing space.
                stringBuilder.Append(analyticsInfo[index].ToString("X2"));
                stringBuilder.Append(" ");
              }
              rawBmuData = stringBuilder.ToString();
              PersistentSettings.LastRawBMUData = (Torritix.Obviria.Configuration.ConfigValue<string>) rawBmuData;
            }
            else
              BatteryController._Logger.Info("BatteryController: Battery: " + this._Battery.Location() + " Has no BMU data to dump");
          }
          else
            BatteryController._Logger.Info("BatteryController: Battery: " + this._Battery.Location() + "has no analytics");
        }
        catch (Exception ex)
        {
          BatteryController._Logger.Error("BatteryController GetRawBmuData: Exception: ", ex);
        }
      }
      return rawBmuData;
    }

    [ExcludeFromCodeCoverage]
    private string CheckForTestMode()
    {
      string path = string.Empty;
      if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BatteryTestMode", EnvironmentVariableTarget.Machine)))
      {
        try
        {
          DirectoryInfo directoryInfo = new DirectoryInfo(ApplicationData.GetLocalPathName("BatteryTest"));
          if (Directory.Exists(directoryInfo.FullName))
          {
            FileInfo[] files;
            if (this.fileToUseThisSession == string.Empty)
            {
              // Example: while less than PeriodicScanDayInterval days have passed since the last
              // test read, "before" files are used, otherwise "after" files. With nothing stored,
              // the default read time is now, so "before" is picked.
              if (DateTime.Now < ((DateTime) PersistentSettings.BatteryTestFileReadTime).AddDays((double) (int) BatteryConfig.PeriodicScanDayInterval))
                this.fileToUseThisSession = "*before*.txt";
              else
                this.fileToUseThisSession = "*after*.txt";
            }
            files = directoryInfo.GetFiles(this.fileToUseThisSession);
            // Restamped on every call, even when no file matches. Only a gap of the full interval
            // between test reads leads to the "after" files.
            PersistentSettings.BatteryTestFileReadTime = (Torritix.Obviria.Configuration.ConfigValue<DateTime>) DateTime.Now;
            if (files.Length != 0)
              path = File.ReadAllText(files[0].FullName);
          }
        }
        catch (Exception ex)
        {
          BatteryController._Logger.Error("BatteryController: CheckForTestMode exception: ", ex);
        }
      }
      return path;
    }

    /// <summary>
    /// Builds a new interface only while _Battery is null. Once it is set, this returns true
    /// without calling Initialize again.
    /// </summary>
    private bool InitializeBatteryBiosInterface()
    {
      if (this._Battery != null)
        return true;
      this._Battery = new Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface.BiosInterface();
      return this._Battery.Initialize();
    }
  }
}

/*
 * Stores the battery state that persists between runs in the XML file bound by
 * Battery.ConfigureFile. The state covers read timestamps, the last raw BMU dump, the last
 * processed dump, the previous eight BMU tables and their diffs, and the old table 5. Each static
 * property reads its own key, the property name, through Config.Get with a default, and writes
 * through Config.Set. BatteryController reads and rewrites these values during each raw read and
 * diff pass. CheckDependencies reads LastBMUTable1Data to decide whether to prime them.
 */
using Torritix.Obviria.Configuration;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
  public sealed class PersistentSettings : Torritix.Obviria.Configuration.Config<PersistentSettings>
  {
    /// <summary>
    /// The default is computed on each read while nothing is stored. Fifteen days back exceeds the
    /// default 7-day interval, so the first raw read goes to hardware.
    /// </summary>
    public static ConfigValue<DateTime> LastBmuReadTime
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<DateTime>(DateTime.Now.AddDays(-15.0), nameof (LastBmuReadTime));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<DateTime>(value, nameof (LastBmuReadTime));
    }

    public static ConfigValue<DateTime> BatteryTestFileReadTime
    {
      // Defaulting to now means a first test-mode run, with nothing stored, picks the "before"
      // files.
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<DateTime>(DateTime.Now, nameof (BatteryTestFileReadTime));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<DateTime>(value, nameof (BatteryTestFileReadTime));
    }

    public static ConfigValue<DateTime> LastProcessTime
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<DateTime>(DateTime.Now.AddDays(-15.0), nameof (LastProcessTime));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<DateTime>(value, nameof (LastProcessTime));
    }

    /// <summary>
    /// Holds table 5 as it was before the latest diff pass replaced LastBMUTable5Data.
    /// </summary>
    public static ConfigValue<string> OldTable5Data
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (OldTable5Data));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (OldTable5Data));
    }

    public static ConfigValue<string> LastRawBMUData
    {
      // The hex dump from the last successful read, returned while the scan interval has not yet
      // run out.
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastRawBMUData));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastRawBMUData));
    }

    public static ConfigValue<string> LastBMUDataProcessed
    {
      // The dump last handed to the diff transform. A new dump equal to this one skips the
      // transform and returns the stored diffs.
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUDataProcessed));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUDataProcessed));
    }

    public static ConfigValue<string> BMUTable1Diffs
    {
      // BMUTable1Diffs through BMUTable6Diffs are written together, in this order, from one diff
      // array. An empty table 1 diff makes GetBMUDataTableDiffs treat all of them as absent.
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable1Diffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable1Diffs));
    }

    public static ConfigValue<string> BMUTable2Diffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable2Diffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable2Diffs));
    }

    public static ConfigValue<string> BMUTable3aDiffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable3aDiffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable3aDiffs));
    }

    public static ConfigValue<string> BMUTable3bDiffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable3bDiffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable3bDiffs));
    }

    public static ConfigValue<string> BMUTable4aDiffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable4aDiffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable4aDiffs));
    }

    public static ConfigValue<string> BMUTable4bDiffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable4bDiffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable4bDiffs));
    }

    public static ConfigValue<string> BMUTable5Diffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable5Diffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable5Diffs));
    }

    public static ConfigValue<string> BMUTable6Diffs
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (BMUTable6Diffs));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (BMUTable6Diffs));
    }

    /// <summary>
    /// LastBMUTable1Data through LastBMUTable6Data form the baseline that the next dump is compared
    /// against, and are replaced together after each transform. An empty table 1 here makes
    /// CheckDependencies run a priming diff pass.
    /// </summary>
    public static ConfigValue<string> LastBMUTable1Data
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable1Data));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable1Data));
    }

    public static ConfigValue<string> LastBMUTable2Data
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable2Data));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable2Data));
    }

    public static ConfigValue<string> LastBMUTable3aData
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable3aData));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable3aData));
    }

    public static ConfigValue<string> LastBMUTable3bData
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable3bData));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable3bData));
    }

    public static ConfigValue<string> LastBMUTable4aData
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable4aData));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable4aData));
    }

    public static ConfigValue<string> LastBMUTable4bData
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable4bData));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable4bData));
    }

    public static ConfigValue<string> LastBMUTable5Data
    {
      // Copied into OldTable5Data just before each overwrite.
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable5Data));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable5Data));
    }

    public static ConfigValue<string> LastBMUTable6Data
    {
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("", nameof (LastBMUTable6Data));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (LastBMUTable6Data));
    }

    public static ConfigValue<string> Batman3Version
    {
      // "1" is the default that GetBatman3Version returns while no value is stored.
      get => Torritix.Obviria.Configuration.Config<PersistentSettings>.Get<string>("1", nameof (Batman3Version));
      set => Torritix.Obviria.Configuration.Config<PersistentSettings>.Set<string>(value, nameof (Batman3Version));
    }
  }
}

using Torritix.Obviria.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;

/// <summary>
/// Loads the configuration from the persist storage
/// </summary>
[ExcludeFromCodeCoverage]
sealed class PresenceDetectionPersistConfiguration : Config<PresenceDetectionPersistConfiguration>
{
	/// <summary>
	/// Indicates whether the user consent has been agreed
	/// </summary>
	public static ConfigValue<bool> ConsentAgreed
	{
		// The argument to Get is the value returned when nothing is stored. Consent starts false,
		// so a fresh install is treated as not having agreed.
		get => Get(false);
		set => Set(value);
	}

	/// <summary>
	/// Indicates whether the presence detection module is enabled
	/// </summary>
	public static ConfigValue<bool> PresenceDetectionEnabled
	{
		// The module defaults to enabled, unlike consent. A fresh install therefore reads as
		// enabled but not yet consented.
		get => Get(true);
		set => Set(value);
	}

	/// <summary>
	/// Indicates whether the presence detection sticky banner has been displayed
	/// </summary>
	public static ConfigValue<bool> StickyBannerDisplayed
	{
		get => Get(false);
		set => Set(value);
	}

	/// <summary>
	/// Indicates the number of times the WOA toast has been shown
	/// </summary>
	public static ConfigValue<int> WOAToastCount
	{
		// Toast counters start at zero and are stored as int.
		get => Get(0);
		set => Set(value);
	}

	/// <summary>
	/// Indicates the number of times the external sensor toast has been shown
	/// </summary>
	public static ConfigValue<int> ExternalSensorToastCount
	{
		get => Get(0);
		set => Set(value);
	}

	/// <summary>
	/// Indicates the date of the last time the telemetry monthly settings were sent
	/// </summary>
	public static ConfigValue<DateTime> TelemetryMonthySettingsLastTimeStamp
	{
		// DateTime.MinValue means never sent. Any date comparison then treats the monthly send as
		// overdue on first run.
		get => Get(DateTime.MinValue);
		set => Set(value);
	}

	/// <summary>
	/// Indicates whether the Wake on Approach feature is expanded
	/// </summary>
	public static ConfigValue<bool> WakeOnApproachExpanded
	{
		// All four panel-expanded flags default to true, so each section opens expanded until the
		// user collapses it.
		get => Get(true);
		set => Set(value);
	}

	/// <summary>
	/// Indicates whether the Walk Away Lock feature is expanded
	/// </summary>
	public static ConfigValue<bool> WalkAwayLockExpanded
	{
		get => Get(true);
		set => Set(value);
	}

	/// <summary>
	/// Timestamp showing the time until the Snoozed Walk Away Lock is enabled
	/// </summary>
	public static ConfigValue<DateTime> SnoozedUntilTimeStamp
	{
		// DateTime.MinValue here means there is no active snooze, because any present time is
		// later than it.
		get => Get(DateTime.MinValue);
		set => Set(value);
	}

	/// <summary>
	/// Indicates whether the On Looker Detection feature is expanded
	/// </summary>
	public static ConfigValue<bool> ODExpanded
	{
		get => Get(true);
		set => Set(value);
	}

	/// <summary>
	/// Indicates whether the Look Away Detection feature is expanded
	/// </summary>
	public static ConfigValue<bool> LADExpanded
	{
		get => Get(true);
		set => Set(value);
	}
}

using Torritix.UUE.CoreCommon.Configurations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;

/// <summary>
/// This is the configuration for the presence detection
/// </summary>
public class PresenceDetectionConfiguration : ConfigurationBase, IPresenceDetectionConfiguration
{
	/// <summary>
	/// File name for the presence detection configuration
	/// </summary>
	public const string FileName = "PresenceDetection.cfg";

	/// <summary>
	/// Indicates whether the user consent has been agreed
	/// </summary>
	public bool UserConsentAgreed
	{
		// Consent lives only in the persisted store; this wrapper keeps no copy, so every read
		// reflects the latest value written through either class.
		get => PresenceDetectionPersistConfiguration.ConsentAgreed;
		set => PresenceDetectionPersistConfiguration.ConsentAgreed = value;
	}

	/// <summary>
	/// Indicates whether the presence detection module is enabled
	/// </summary>
	public bool ModuleEnabled
	{
		// ModuleEnabled is not part of IPresenceDetectionConfiguration, so callers holding only
		// the interface cannot read or change it. The persisted default is true.
		get => PresenceDetectionPersistConfiguration.PresenceDetectionEnabled;
		set => PresenceDetectionPersistConfiguration.PresenceDetectionEnabled = value;
	}

	/// <summary>
	/// Indicates whether the presence detection sticky banner notification has been displayed
	/// </summary>
	public bool StickyBannerNotificationDisplayed
	{
		// Stays false until something sets it, so a banner keyed on this flag appears at most once
		// per stored configuration.
		get => PresenceDetectionPersistConfiguration.StickyBannerDisplayed;
		set => PresenceDetectionPersistConfiguration.StickyBannerDisplayed = value;
	}

	/// <summary>
	/// Indicates the number of times the WOA toast has been shown
	/// </summary>
	public int WOAToastCount
	{
		// The count is only stored here; the limit that stops further toasts is applied wherever
		// the count is compared.
		get => PresenceDetectionPersistConfiguration.WOAToastCount;
		set => PresenceDetectionPersistConfiguration.WOAToastCount = value;
	}

	/// <summary>
	/// Indicates the number of times the external sensor toast has been shown
	/// </summary>
	public int ExternalSensorToastCount
	{
		get => PresenceDetectionPersistConfiguration.ExternalSensorToastCount;
		set => PresenceDetectionPersistConfiguration.ExternalSensorToastCount = value;
	}

	/// <summary>
	/// Indicates the date of the last time the telemetry monthly settings were sent
	/// </summary>
	public DateTime TelemetryMonthlySettingsLastSentDate
	{
		// The property names differ: this public name maps to the stored key spelled
		// "TelemetryMonthySettingsLastTimeStamp". Renaming the stored key would make existing
		// files fall back to DateTime.MinValue.
		get => PresenceDetectionPersistConfiguration.TelemetryMonthySettingsLastTimeStamp;
		set => PresenceDetectionPersistConfiguration.TelemetryMonthySettingsLastTimeStamp = value;
	}

	/// <summary>
	/// Indicates whether the Wake on Approach feature is expanded
	/// </summary>
	public bool WakeOnApproachExpanded
	{
		get => PresenceDetectionPersistConfiguration.WakeOnApproachExpanded;
		set => PresenceDetectionPersistConfiguration.WakeOnApproachExpanded = value;
	}

	/// <summary>
	/// Indicates whether the Walk Away Lock feature is expanded
	/// </summary>
	public bool WalkAwayLockExpanded
	{
		get => PresenceDetectionPersistConfiguration.WalkAwayLockExpanded;
		set => PresenceDetectionPersistConfiguration.WalkAwayLockExpanded = value;
	}

	/// <summary>
	/// Timestamp showing the time until the Snoozed Walk Away Lock is enabled
	/// </summary>
	public DateTime SnoozedUntilTimeStamp
	{
		// DateTime.MinValue is the stored default, so with no snooze ever set the snooze-until
		// time is always in the past.
		get => PresenceDetectionPersistConfiguration.SnoozedUntilTimeStamp;
		set => PresenceDetectionPersistConfiguration.SnoozedUntilTimeStamp = value;
	}

	/// <summary>
	/// Indicates whether the On Looker Detection feature is expanded
	/// </summary>
	public bool ODExpanded
	{
		get => PresenceDetectionPersistConfiguration.ODExpanded;
		set => PresenceDetectionPersistConfiguration.ODExpanded = value;
	}

	/// <summary>
	/// Indicates whether the Look Away Detection feature is expanded
	/// </summary>
	public bool LADExpanded
	{
		get => PresenceDetectionPersistConfiguration.LADExpanded;
		set => PresenceDetectionPersistConfiguration.LADExpanded = value;
	}

	/// <inheritdoc />
	[ExcludeFromCodeCoverage]
	public override Type GetInternalConfigurationType() => typeof(PresenceDetectionPersistConfiguration);
}

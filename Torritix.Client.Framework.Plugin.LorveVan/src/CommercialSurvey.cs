/*
 * Schedules survey toasts on the plugin scheduler and shows each one only while a stored pop-up
 * counter stays below its cap. The Register methods add a one-time event when none with that ID
 * exists yet. When the event fires, the scheduler handlers run a signed watcher process to read
 * the notification state. They then show the toast, raise the counter and schedule the next
 * attempt. The user-action handlers set the counter to the cap when feedback is given, which stops
 * all later toasts. The PNPS path also sends telemetry when a toast is sent and when the user acts
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Management;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using LorveVan;
using Event = Torritix.Enterprise.Client.Framework.Contract.Telemetry.Event;
using System.Diagnostics.CodeAnalysis;
using InterProcessCommunication = Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using UnmanagedDllReference = Torritix.Obviria.Verification.UnmanagedDllReference;

namespace RalveZa.Plugin.LorveVan
{

	public static partial class CommercialSurvey
	{
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(CommercialSurvey));
		/// <summary>
		/// The watcher executable in the install folder; GetSystemNotificationstate checks its
		/// signature first and then runs it with "/notificationstate".
		/// </summary>
		private static readonly string _AppPerfForegroundWatcherPath = Path.Combine(ApplicationData.InstallFolder, $"{APP_PERF_FOREGROUND_WATCHER}.exe");
		/// <summary>
		/// Both scheduler handlers need the watcher to return this value before they show a toast;
		/// any other result schedules a retry 4 hours later without raising the counter.
		/// </summary>
		private static readonly int _AcceptsNotifications = 5;
		/// <summary>
		/// RegisterCommercialSurveyEvent stops once the stored Later-click count reaches 3; that
		/// count defaults to -1.
		/// </summary>
		private static readonly int _ToastLaterClickBound = 3;
		/// <summary>
		/// Limit on toasts per survey: a counter of 2 or more stops registration and both handlers,
		/// and a feedback click sets the counter straight to this value.
		/// </summary>
		private static readonly int _ToastPopUpBound = 2;
		private const string APP_PERF_FOREGROUND_WATCHER = "ForegroundWatcher";

		private static readonly TimeSpan _SecondAttemptGetNotificationStateTimeOffset = TimeSpan.FromHours(4);
		private static readonly TimeSpan _NextSchedulerTimeOffset = TimeSpan.FromDays(7);
		/// <summary>
		/// 15 days plus 3 hours from when the event is registered; registering at 09:00 makes the
		/// event fire at 12:00 fifteen days later.
		/// </summary>
		private static readonly TimeSpan _Next15DaysWithAnchorPointOffset = TimeSpan.FromDays(15) + TimeSpan.FromHours(3);
		private static readonly TimeSpan _Next75DaysWithAnchorPointOffset = TimeSpan.FromDays(75) + TimeSpan.FromHours(3);
		/// <summary>
		/// Each entry is matched, ignoring case, as a substring of the model string from WMI, so a
		/// model such as "Latitude 7420" qualifies.
		/// </summary>
		private static readonly List<string> _PNPSSupportedModels = new List<string>() { "Latitude", "Precision", "Optiplex" };
		/// <summary>
		/// Each user-action handler ignores actions whose FriendlyName differs from its own toast's
		/// name, which is how a click reaches the right survey.
		/// </summary>
		private const string _CommercialSurveyToastFriendlyName = "CommercialSurvey";
		private const string _PNPSCommercialSurveyToastFriendlyName = "PNPSCommercialSurvey";

		/// <summary>
		/// Read once when the type is initialised; if the plugin instance is null, these stay null
		/// and the ?. calls below skip scheduling and toast lookup.
		/// </summary>
		private static readonly IPluginScheduler _PluginScheduler = Torritix.Enterprise.Client.Framework.Plugin<LorveVan>.Instance?.Scheduler;
		private static readonly IPluginCommandRouter _CommandRouter = Torritix.Enterprise.Client.Framework.Plugin<LorveVan>.Instance?.CommandRouter;
		/// <summary>
		/// Runs the given executable with the given arguments and flag, and returns its integer
		/// result, which is used here as the notification state.
		/// </summary>
		private static readonly Func<string, string, bool, int> _LaunchProcess = LogonUser.LaunchProcess;
		/// <summary>
		/// The action string for a click on the toast body; HandlePNPSUserAction compares it to the
		/// action ignoring case.
		/// </summary>
		private static string _ClickToastId = "F6153A96-A46E-497E-9C5C-E03E9D7C0610";

		[Obsolete("This method is deprecated. Please reference https://tracker.example/browse/GENESIS-12657")]
		public static void RegisterCommercialSurveyEvent()
		{
			// Either stored cap ends registration: 3 or more Later clicks, or 2 or more pop-ups.
			if (PersistentSettings.CommercialSurveyToastLaterClickCount >= _ToastLaterClickBound)
			{
				return;
			}

			if (PersistentSettings.CommercialSurveyToastPopUpCount >= _ToastPopUpBound)
			{
				return;
			}

			// Registration happens only when no scheduled event has this ID, so repeated calls
			// don't queue duplicate events.
			var isNonExistedEvent = (bool)_PluginScheduler?.GetEvents().All(x => x.EventID != EventID.CommercialSurvey);
			_Logger.Info($"No existed commercial survey event: {isNonExistedEvent}");

			if (isNonExistedEvent)
			{
				_Logger.Info($"Register one time event ({DateTime.Now + _Next15DaysWithAnchorPointOffset}) for commercial survey");
				_PluginScheduler?.RegisterOneTimeEvent(EventID.CommercialSurvey, DateTime.Now + _Next15DaysWithAnchorPointOffset);
			}
		}

		/// <summary>
		/// Runs when the scheduled event fires; every toast that is sent successfully raises the
		/// counter, and while the counter is below the cap another attempt is queued a week later.
		/// </summary>
		public static void HandleSchedulerEvent()
		{
			if (PersistentSettings.CommercialSurveyToastPopUpCount >= _ToastPopUpBound)
			{
				return;
			}

			var systemNotificationstate = GetSystemNotificationstate();

			if (systemNotificationstate == _AcceptsNotifications)
			{
				if (SendCommercialSurveyToast())
				{
					// Worked case: the count goes from 0 to 1 after the first toast, and since 1 <
					// 2 a 7-day retry is queued; the second toast makes it 2, so nothing more is
					// scheduled.
					PersistentSettings.CommercialSurveyToastPopUpCount = PersistentSettings.CommercialSurveyToastPopUpCount + 1;
					if (PersistentSettings.CommercialSurveyToastPopUpCount < _ToastPopUpBound)
					{
						_Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + _NextSchedulerTimeOffset}) for second attempt");
						_PluginScheduler?.RegisterOneTimeEvent(EventID.CommercialSurvey, DateTime.Now + _NextSchedulerTimeOffset);
					}
				}
			}
			else
			{
				_Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + _SecondAttemptGetNotificationStateTimeOffset}) for second attempt");
				_PluginScheduler?.RegisterOneTimeEvent(EventID.CommercialSurvey, DateTime.Now + _SecondAttemptGetNotificationStateTimeOffset);
			}
		}

		/// <summary>
		/// Only the GiveFeedback action of the "CommercialSurvey" toast changes state; action
		/// strings that don't parse as an enum name are dropped.
		/// </summary>
		public static void HandleUserAction(ActionInfo actionInfo)
		{
			if (actionInfo.FriendlyName != _CommercialSurveyToastFriendlyName)
			{
				return;
			}

			if (!Enum.TryParse(actionInfo.Action, out CommercialSurveyToastAction action))
			{
				return;
			}

			if (action == CommercialSurveyToastAction.CommercialSurveyGiveFeedback)
			{
				// Setting the count to the cap makes HandleSchedulerEvent return at its first
				// check, so no further toasts appear.
				PersistentSettings.CommercialSurveyToastPopUpCount = _ToastPopUpBound;
			};
		}

		/// <summary>
		/// Builds a one-button toast from wording keys, with the machine model in place of
		/// {%value%}; it returns true only if the toast service exists and reports Success.
		/// </summary>
		private static bool SendCommercialSurveyToast()
		{
			_Logger.Info($"Send commercial survey toast");

			var template = new OneButtonToastTemplate(_CommercialSurveyToastFriendlyName,
				nameof(InterProcessCommunication.ILorveVan), string.Empty,
				"Toast_CommercialSurvey_Title", nameof(CommercialSurveyToastAction.CommercialSurveyGiveFeedback), "Toast_CommercialSurvey_GiveFeedback");

			template.WordingTokenDictionary.Add("{%value%}", GetSystemModel());

			var toastService = _CommandRouter?.Get<IToast>();

			var model = template.ToToast();

			return toastService is not null && toastService.Add(model) == ToastAddRemoveResult.Success;
		}

		[Obsolete("This method is deprecated. Please reference https://tracker.example/browse/GENESIS-12568")]
		public static void RegisterPNPSCommercialSurveyEvent()
		{
			// Registration needs both room under the pop-up cap and a supported model, so
			// unsupported machines never get the event.
			if (PersistentSettings.PNPSCommercialSurveyToastPopUpCount >= _ToastPopUpBound || !IsPNPSSupportModel())
			{
				return;
			}

			// The same check for an existing event as in RegisterCommercialSurveyEvent, keyed here
			// on the PNPS event ID.
			var isNonExistedEvent = (bool)_PluginScheduler?.GetEvents().All(x => x.EventID != EventID.PNPSCommercialSurvey);
			_Logger.Info($"No existed commercial survey event: {isNonExistedEvent}");

			if (isNonExistedEvent)
			{
				_Logger.Info($"Register one time event ({DateTime.Now + _Next75DaysWithAnchorPointOffset}) for pNPS commercial survey");
				_PluginScheduler?.RegisterOneTimeEvent(EventID.PNPSCommercialSurvey, DateTime.Now + _Next75DaysWithAnchorPointOffset);
			}
		}
		/// <summary>
		/// Returns false for an empty model, which includes the case where the WMI query failed,
		/// because GetSystemModel then returns "".
		/// </summary>
		private static bool IsPNPSSupportModel()
		{
			var systemModel = GetSystemModel();
			if (!string.IsNullOrEmpty(systemModel))
                {
					foreach(var model in _PNPSSupportedModels) 
					{
					    // Upper-casing both sides makes the substring test ignore case.
					    if (systemModel.ToUpper().Contains(model.ToUpper()))
					    {
						    return true;
					    }
				    }
                }

			return false;
		}

		[Obsolete("This method is deprecated. Please reference https://tracker.example/browse/GENESIS-12568")]
		public static void HandlePNPSSchedulerEvent()
		{
			// Follows the same flow as HandleSchedulerEvent, but uses the PNPS counter and event
			// ID.
			if (PersistentSettings.PNPSCommercialSurveyToastPopUpCount >= _ToastPopUpBound)
			{
				return;
			}

			var systemNotificationstate = GetSystemNotificationstate();

			if (systemNotificationstate == _AcceptsNotifications)
			{
				if (SendPNPSCommercialSurveyToast())
				{
					PersistentSettings.PNPSCommercialSurveyToastPopUpCount = PersistentSettings.PNPSCommercialSurveyToastPopUpCount + 1;
					if (PersistentSettings.PNPSCommercialSurveyToastPopUpCount < _ToastPopUpBound)
					{
						_Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + _NextSchedulerTimeOffset}) for second attempt");
						_PluginScheduler?.RegisterOneTimeEvent(EventID.PNPSCommercialSurvey, DateTime.Now + _NextSchedulerTimeOffset);
					}
				}
			}
			else
			{
				_Logger.Info($"Failed to pass condition: Register one time event ({DateTime.Now + _SecondAttemptGetNotificationStateTimeOffset}) for second attempt");
				_PluginScheduler?.RegisterOneTimeEvent(EventID.PNPSCommercialSurvey, DateTime.Now + _SecondAttemptGetNotificationStateTimeOffset);
			}
		}

		public static void HandlePNPSUserAction(ActionInfo actionInfo)
		{
			if (actionInfo.FriendlyName != _PNPSCommercialSurveyToastFriendlyName)
			{
				return;
			}

			var actionType = "";
			// Read before any update, so a feedback click reports how many toasts have been shown
			// so far, not the cap.
			var triggerType = PersistentSettings.PNPSCommercialSurveyToastPopUpCount.ToString();
			// A body click arrives as this id rather than as an enum name, so it is tested on its
			// own.
			var isClickToastBody = String.Compare(actionInfo.Action, _ClickToastId, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.IgnoreCase) == 0;
			// Returns only when the action is neither a known enum name nor the body-click id.
			if (!Enum.TryParse(actionInfo.Action, out CommercialSurveyToastAction action) && !isClickToastBody)
			{
				return;
			}

			if (action == CommercialSurveyToastAction.PNPSCommercialSurveyGiveFeedback)
			{
				PersistentSettings.PNPSCommercialSurveyToastPopUpCount = _ToastPopUpBound;
				actionType = "ShareFeedback";
			}
			else if (isClickToastBody)
            {
				actionType = "Body";
			};
			
			// Telemetry errors are logged and swallowed, so handling the user action never throws
			// from here.
			try
			{
				var itlEvent = new ComplexEvent()
				{
					Tag = new EventTag { Value = "DO-Toast-pNPSCommercialSurvey" },
					KeyValuePairs = new List<KeyValuePair<string, string>>(),
				};
				itlEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("NotificationTrigger", triggerType));
				itlEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("Action", actionType));
				_CommandRouter?.Get<ITelemetry>()?.Send(itlEvent);
			}
			catch (Exception e)
			{
				_Logger.Error("Send telemetry failed.", e);
			}


		}

		/// <summary>
		/// Sends "Sent" telemetry only when the toast was added successfully; the caller raises the
		/// counter after this returns.
		/// </summary>
		private static bool SendPNPSCommercialSurveyToast()
		{
			_Logger.Info($"Send PNPS commercial survey toast");


			var template = new OneButtonToastTemplate(_PNPSCommercialSurveyToastFriendlyName,
			    nameof(InterProcessCommunication.ILorveVan), string.Empty,
			    "Toast_PNPSCommercialSurvey_Title", nameof(CommercialSurveyToastAction.PNPSCommercialSurveyGiveFeedback), "Toast_CommercialSurvey_GiveFeedback");

			template.WordingTokenDictionary.Add("{%value%}", GetSystemModel());

			var toastService = _CommandRouter?.Get<IToast>();

			var model = template.ToToast();

			var result = toastService is not null && toastService.Add(model) == ToastAddRemoveResult.Success;

			if (result)
            {
				try
				{
					var itlEvent = new ComplexEvent()
					{
						Tag = new EventTag { Value = "DO-Toast-pNPSCommercialSurvey-Sent" },
						KeyValuePairs = new List<KeyValuePair<string, string>>(),
					};
					// Adds 1 because the counter has not been raised yet; the first toast, with
					// the count at 0, reports "1".
					string triggerType = (PersistentSettings.PNPSCommercialSurveyToastPopUpCount + 1).ToString();
					itlEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("NotificationTrigger", triggerType));
					_CommandRouter?.Get<ITelemetry>()?.Send(itlEvent);
				}
				catch (Exception e)
				{
					_Logger.Error("Send telemetry failed.", e);
				}
			}

			return result;
		}

		/// <summary>
		/// Keeps the Model value of the last WMI result; any exception is logged and the method
		/// returns whatever was set before it, or "" if nothing was.
		/// </summary>
		private static string GetSystemModel()
		{
			var systemModel = "";
			try
			{
				// The using declaration disposes the searcher when the method leaves the try
				// block.
				using var mos = new ManagementObjectSearcher("SELECT Model FROM Win32_ComputerSystem");

				foreach (var managementObject in mos.Get().OfType<ManagementObject>())
				{
					systemModel = managementObject["Model"].ToString();
				}
			} 
            catch 
            {
				_Logger.Error("Unable to get System Model info");
			}
			

			return systemModel;
		}
		/// <summary>
		/// The signature check runs first and rethrows on failure, so an unsigned watcher stops the
		/// scheduler handler before any toast is shown or any retry is scheduled.
		/// </summary>
		private static int GetSystemNotificationstate()
		{
			ValidateTorritixSigned(_AppPerfForegroundWatcherPath);
			// The interpolation produces "/notificationstate".
			var parameters = $"/{"notificationstate"}";
			var result = _LaunchProcess(_AppPerfForegroundWatcherPath, parameters, true);
			_Logger.Info($"Notification state result: {result}");
			return result;
		}

		/// <summary>
		/// Creating an UnmanagedDllReference for the path is the check; it is disposed at once. An
		/// AuthenticationException is logged as fatal and rethrown, and other exceptions pass
		/// through without being logged.
		/// </summary>
		[ExcludeFromCodeCoverage]
		private static void ValidateTorritixSigned(string path)
		{
			try
			{
				using var unmanagedDllReference = new UnmanagedDllReference(path);
			}
			catch (AuthenticationException e)
			{
				_Logger.Fatal($"CommercialSurvey: No valid signature found on {path}", e);
				throw;
			}
		}

	}
}

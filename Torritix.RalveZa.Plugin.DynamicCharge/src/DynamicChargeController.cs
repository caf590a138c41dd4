/*
 * Decides a battery charging mode from a machine-learning prediction and applies it. Start reads
 * BMU table differences from the settings service and rewrites MLFile.csv as a header plus one row
 * built by ChargingModeProcessing. It then checks DNN.exe through UnmanagedDllReference, runs it
 * through _LogonUser, and reads exit codes 0, 1 and 2 as Fast, Standard and Optimized. The
 * prediction is saved in PersistentSettings and then applied through SetChargingMode or offered in
 * a toast, depending on how the platform's current mode compares with
 * PersistentSettings.lastChargingModeSet. SetChargingMode is the only place here that writes
 * lastChargingModeSet, and it sends telemetry and a performance feed entry after each change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using RalveZa.Environment.Extension;
using System.Security.Authentication;
using Torritix.Obviria.Verification;

namespace RalveZa.Plugin.DynamicCharge
{
    public sealed class DynamicChargeController : IDynamicChargeController
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DynamicCharge));
        /// <summary>
        /// Folder where Start creates, when needed, and rewrites MLFile.csv on every run that finds
        /// BMU differences.
        /// </summary>
        private static readonly string _PluginLocalFolder = Path.Combine(ApplicationData.LocalFolder, "DynamicCharge");
        /// <summary>
        /// DNN.exe and the four model files that GetProcessArgs looks for must sit directly in this
        /// folder, not in subfolders.
        /// </summary>
        private static readonly string _PluginInstallFolder = Path.Combine(ApplicationData.InstallFolder, "Plugins", "DynamicCharge");
        private static readonly string _DnnExeLocation = Path.Combine(_PluginInstallFolder, "DNN.exe");
        /// <summary>
        /// These strings identify and label the approval toast; PromptUserForApproval passes them
        /// unchanged to GenericActionCenterTemplate and AddButton.
        /// </summary>
        private string friendlyName = "DynamicChargeModeChangeRequest";
        private string contract = "IDynamicCharge";
        private string toastTitle = "Toast_DynamicCharge_ChargeMode_Title";
        private string toastDescription = "Toast_DynamicCharge_ChargeMode_Description";
        private string yesButtonText = "Toast_DynamicCharge_ChargeMode_Button1";
        private string noButtonText = "Toast_DynamicCharge_ChargeMode_Button2";
        /// <summary>
        /// Seventeen column names ending in a newline, so the row appended after them starts on the
        /// second line of the file.
        /// </summary>
        private const string ML_FILE_HEADERS = "dc_time,true_dc_time,ac_time,batt_time,discharge_events,charge_events,ac_sessions,dc_sessions,time_in_rest,time_in_fastcharge,time_in_stdcharge,time_in_topoff,time_in_NVDC,dc_events_gt_3hrs,discharge_events_end_below_5pct,discharge_events_end_below_30pct,discharge_cycles_start_below_60pct\n";
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the shared instance once, on the first read of
        /// Instance, even under concurrent access.
        /// </summary>
        private static Lazy<DynamicChargeController> Lazy { get; } = new Lazy<DynamicChargeController>(() => new DynamicChargeController());

        [ExcludeFromCodeCoverage]
        public static DynamicChargeController Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>
        /// A public field typed as the interface, so another launcher can be assigned; Start runs
        /// DNN.exe only through this field.
        /// </summary>
        public ILogonUser _LogonUser;

        public DynamicChargeController()
        {
            _LogonUser = new LogonUser();
        }

        /// <summary>
        /// Returns success when there is no BMU difference, when the mode is applied or already
        /// matches, or when the user is asked by toast. Each failing step returns its own FailCode,
        /// and any exception becomes FailedToStart.
        /// </summary>
        public Result Start()
        {
            try
            {
                // retrieve bmu data
                string[] bmu_data = GetBMUDataTableDiffs();

                if (bmu_data != null)
                {
                    // A null array means there is nothing new to feed the model, and Start skips
                    // straight to success.
                    _Logger.Info("DynamicChargeController: Detect BMU data diff");

                    // Create ML input file
                    Directory.CreateDirectory(_PluginLocalFolder);
                    string mlInputFilePath = Path.Combine(_PluginLocalFolder, "MLFile.csv");
                    // File.Delete does not fail on a missing file, and the header is rewritten
                    // right after, so the file holds only this run's row.
                    File.Delete(mlInputFilePath);
                    File.WriteAllText(mlInputFilePath, ML_FILE_HEADERS);

                    // Process ML input data
                    using (StreamWriter file = new StreamWriter(mlInputFilePath, true))
                    {
                        // The writer opened above appends after the header and is disposed at the
                        // end of this block, which flushes the row before DNN.exe reads the file.
                        ChargingModeProcessing _ChargingModeProcessing = new ChargingModeProcessing();

                        // ChargingModeProcessing passes this version string on, and
                        // MLInputParameter uses it to choose the counter layout; only "1" selects
                        // the first layout.
                        string bmuVersion = (string)Plugin<DynamicCharge>.Instance.CommandRouter.Get<ISettings>().GetValue((SettingsName)"IBattery.Batman3Version");

                        // get charging information from BMU tables
                        if (_ChargingModeProcessing.WriteChargingInformation(bmu_data.ToList(), file, bmuVersion) == false)
                        {
                            // Aborts before DNN.exe is checked or run, so the model never sees a
                            // partial row.
                            _Logger.Error("DynamicChargeController: Unable to get charging information and write it to MLFile.csv");
                            return new FailResult(FailCode.GetChargeDataProcessingFailure);
                        }
                    }

                    // Check that DNN.exe exists 
                    if (File.Exists(_DnnExeLocation))
                    {
                        try
                        {
                            // Constructing the reference is the whole check. An
                            // AuthenticationException from it is logged as a missing signature and
                            // stops the run before the executable is launched.
                            using (var referece = new UnmanagedDllReference(_DnnExeLocation))
                            {
                                //no-op
                            }
                        }
                        catch (AuthenticationException ex)
                        {
                            _Logger.Fatal($"DynamicChargeController: No valid signature found on {_DnnExeLocation}", ex);
                            return new FailResult(FailCode.MLDllUnsignedFailure);
                        }

                        // Get process args
                        string processArgs = GetProcessArgs(mlInputFilePath);

                        // Run DNN.exe with Process Launcher
                        int mlResponse = _LogonUser.LaunchProcess(_DnnExeLocation, processArgs, true);

                        // Check response from DNN.exe and confirm valid ML output
                        if (mlResponse < 0 || mlResponse > 2)
                        {
                            // Only exit codes 0, 1 and 2 map to a mode, so negative codes and any
                            // code above 2 end here as a processing failure.
                            _Logger.Error($"{nameof(DynamicChargeController)}: DNN.exe failed with error code: {mlResponse}");
                            return new FailResult(FailCode.MLNetworkProcessingFailure);
                        }

                        // get ML charging mode
                        PersistentSettings.lastChargingModeDetected = MapMlResponseToChargingModes(mlResponse);
                        // The detected mode is stored before the branch below, so it is kept even
                        // when it is not applied.
                        _Logger.Info($"{nameof(DynamicChargeController)}: Detected ML Charging Mode {PersistentSettings.lastChargingModeDetected} ({mlResponse})");

                        // Example: last set Fast, platform now Standard, prediction Optimized
                        // gives a toast. Last set Fast, platform Fast, prediction Optimized
                        // switches to Optimized. All three Fast falls through to success.
                        if ((ChargingModes)PersistentSettings.lastChargingModeSet != ChargingModes.ChargeNone)
                        {
                            // Get current charging mode
                            ISettings settings = Plugin<DynamicCharge>.Instance.CommandRouter.Get<ISettings>();
                            if (settings == null)
                            {
                                return new FailResult(FailCode.GetChargingModeFailure);
                            }
                            // Reads the platform's live mode rather than trusting
                            // lastChargingModeSet, because the two can differ.
                            var currentChargingMode = (ChargingModes)settings.GetValue(new SettingsName("IPowerManager.Settings.ChargeMode"));

                            Result checkChargeMode = CheckSupportedMode(currentChargingMode);
                            // Validation, unsupported and invalid-state readings of the current
                            // mode are returned as they are, and no change or prompt follows.
                            if (checkChargeMode.IsFailed())
                            {
                                return checkChargeMode;
                            }

                            _Logger.Info($"{nameof(DynamicChargeController)}: Current: {currentChargingMode}, ML Charging Mode: {PersistentSettings.lastChargingModeDetected}");

                            // charging mode is different from the mode last set
                            if (currentChargingMode != (ChargingModes)PersistentSettings.lastChargingModeSet)
                            {
                                // prompt user for approval
                                PromptUserForApproval();
                                // The live mode no longer matches what this controller last set,
                                // so nothing is changed here; the toast only asks, and Start
                                // reports success whatever the toast outcome.
                                return new SuccessResult();
                            }
                            else if (currentChargingMode != MapMlResponseToChargingModes(mlResponse))
                            {
                                // The live mode still equals the last set mode but differs from
                                // the prediction, so the prediction is applied without asking.
                                var mode = MapMlResponseToChargingModes(mlResponse);
                                return SetChargingMode(mode);
                            }
                        }
                        // if lastChargingModeSet is ChargingModes.ChargeNone, don't provide users an option for the mode ML predicted
                        else
                        {
                            // do not give user a choice on the initial choice
                            var mode = MapMlResponseToChargingModes(mlResponse);
                            // With no mode recorded as set yet, the prediction is applied
                            // directly, and SetChargingMode's result becomes Start's result.
                            return SetChargingMode(mode);
                        }
                    }
                    else
                    {
                        _Logger.Error("DynamicChargeController: Unable to find DNN.exe");
                        return new FailResult(FailCode.MLDllExecutableFailure);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from file I/O, settings casts, process launch and the
                // processing step alike.
                _Logger.Error($"DynamicChargeController: Failed to start", ex);
                return new FailResult(FailCode.FailedToStart);
            }

            return new SuccessResult();
        }

        /// <summary>
        /// Holds nothing that needs releasing, so it always reports success.
        /// </summary>
        public bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Reads and validates the live mode, writes the new mode only if it differs, and then
        /// records it, sends telemetry and logs a performance feed activity. It is used by Start
        /// and is public for other callers.
        /// </summary>
        public Result SetChargingMode(ChargingModes chargeMode)
        {
            try
            {
                // Round-tripping through Enum.Parse yields the mode's name text, for example
                // "ChargeFast", which is used in logs and telemetry.
                string newChargingMode = Enum.Parse(typeof(ChargingModes), chargeMode.ToString()).ToString();
                ISettings settings = Plugin<DynamicCharge>.Instance.CommandRouter.Get<ISettings>();
                if (settings == null)
                {
                    return new FailResult(FailCode.SetChargingModeFailure);
                }

                var currentChargingMode = (ChargingModes)settings.GetValue(new SettingsName("IPowerManager.Settings.ChargeMode"));

                // Refuses to change anything while the platform reports a validation failure, an
                // unsupported mode or an invalid state.
                Result checkChargeMode = CheckSupportedMode(currentChargingMode);
                if (checkChargeMode.IsFailed())
                {
                    return checkChargeMode;
                }

                // When the mode is already in place, there is no write, no telemetry and no update
                // of lastChargingModeSet.
                if (currentChargingMode == chargeMode)
                {
                    return new SuccessResult();
                }

                string oldChargingMode = Enum.Parse(typeof(ChargingModes), currentChargingMode.ToString()).ToString();

                var result = settings.SetValue(new SettingsName("IPowerManager.Settings.ChargeMode"), chargeMode);
                if (result.IsSucceeded())
                {
                    // Telemetry goes out before lastChargingModeSet is updated; SendTelemetry
                    // swallows its own errors, so it cannot stop the update.
                    SendTelemetry(oldChargingMode, newChargingMode);
                    // Start compares against this value on later runs to tell whether the mode was
                    // changed by something other than this controller.
                    PersistentSettings.lastChargingModeSet = chargeMode;
                    _Logger.Info($"{nameof(DynamicChargeController)}: Set charging mode to: {newChargingMode}");

                    // These defaults are kept for ChargeOptimized and any mode other than
                    // ChargeFast and ChargeStandard.
                    var activityName = "PerfFeed_Power_ChangeToStandard";
                    var activityDescription = "Changed charge profile to Standard, to guarantee runtime on the go";
                    if (chargeMode == ChargingModes.ChargeFast)
                    {
                        activityName = "PerfFeed_Power_ChangeToExpress";
                        activityDescription = "Changed charge profile to Express, to guarantee runtime on the go";
                    }
                    else if (chargeMode == ChargingModes.ChargeStandard)
                    {
                        activityName = "PerfFeed_Power_ChangeToAC";
                        activityDescription = "Changed charge profile to AC, to guarantee runtime on the go";
                    }
                    _Logger.Info("Sending Performance feed about charge profile.");
                    _Logger.ActivityNormal(PerformanceFeedStatus.TaskCompletedSuccess, "PerfFeed_Feature_Title_POWER", "POWER", activityName, activityDescription);
                }
                else
                {
                    _Logger.Error($"{nameof(DynamicChargeController)}: Unable to Set Charging Mode to:  {newChargingMode}");
                    // The settings service's own failure result is passed back unchanged, and
                    // lastChargingModeSet is left as it was.
                    return result;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(DynamicChargeController)}: SetChargingMode failure", ex);
                return new FailResult(FailCode.SetChargingModeFailure);
            }

            return new SuccessResult();
        }

        /// <summary>
        /// Both Start and SetChargingMode run the live mode through this check before acting. Any
        /// value other than the three listed counts as usable.
        /// </summary>
        internal static Result CheckSupportedMode(ChargingModes currentChargeMode)
        {
            switch (currentChargeMode)
            {
                case ChargingModes.ChargeValidationFailed:
                    return new FailResult(FailCode.ChargingModeValidationFailed);
                case ChargingModes.ChargeNotSupported:
                    return new FailResult(FailCode.ChargingModeNotSupported);
                case ChargingModes.ChargeStateInvalid:
                    return new FailResult(FailCode.ChargingModeStateInvalid);
                default:
                    return new SuccessResult();
            }
        }

        /// <summary>
        /// Runs inside Start's try block, so a missing settings service or a value of another type
        /// ends as FailedToStart.
        /// </summary>
        private string[] GetBMUDataTableDiffs()
        {
            ISettings settings = Plugin<DynamicCharge>.Instance.CommandRouter.Get<ISettings>();
            return (string[]) settings.GetValue((SettingsName)"IBattery.BMUDataTableDiffs");
        }

        /// <summary>
        /// Any value outside 0 to 2 gives ChargeNone, although Start has already rejected such
        /// codes before calling this.
        /// </summary>
        private ChargingModes MapMlResponseToChargingModes(int mlResponse)
        {
            ChargingModes chargingMode = ChargingModes.ChargeNone;
            switch (mlResponse)
            {
                case 0:
                    chargingMode = ChargingModes.ChargeFast;
                    break;
                case 1:
                    chargingMode = ChargingModes.ChargeStandard;
                    break;
                case 2:
                    chargingMode = ChargingModes.ChargeOptimized;
                    break;
            }
            return chargingMode;
        }

        /// <summary>
        /// Builds a toast with two buttons whose actions are the ChargeModeYes and ChargeModeNo
        /// names. A failed send is only logged and does not change Start's success result.
        /// </summary>
        private void PromptUserForApproval()
        {
            var toast = new GenericActionCenterTemplate(friendlyName, contract, toastTitle, toastDescription);
            var yesAction = ToastAction.ChargeModeYes.ToString();
            toast.AddButton(yesButtonText, yesAction);
            var noAction = ToastAction.ChargeModeNo.ToString();
            toast.AddButton(noButtonText, noAction);

            IToast toastService = Plugin<DynamicCharge>.Instance.CommandRouter.Get<IToast>();
            ToastNotificationModel notification = toast.ToToast();
            if (toastService.Add(notification) != ToastAddRemoveResult.Success)
            {
                _Logger.Error($"{nameof(DynamicChargeController)}:Failed to send Toast notification for DynamicChargeModeChangeRequest.");
            }
            else
            {
                _Logger.Info($"{nameof(DynamicChargeController)}:Sent Toast notification for DynamicChargeModeChangeRequest.");
            }
        }

        /// <summary>
        /// Returns an empty string when the input file or any model file is missing, or on an
        /// error. Start still launches DNN.exe with those empty arguments and relies on the exit
        /// code check.
        /// </summary>
        private string GetProcessArgs(string mlFile)
        {
            if (File.Exists(mlFile) == false)
            {
                return string.Empty;
            }

            DirectoryInfo dir = new DirectoryInfo(_PluginInstallFolder);
            try
            {
                // Each pattern is an exact file name, so each array holds at most one entry. On an
                // empty array, First throws, and the catch below turns that into an empty result.
                FileInfo[] definitionFiles = dir.GetFiles("dnn-sample.xml");
                FileInfo[] featureFile = dir.GetFiles("feature_df.csv");
                FileInfo[] l1HintFile = dir.GetFiles("l1_wb.csv");
                FileInfo[] l2NodeFile = dir.GetFiles("l2_wb.csv");

                if (File.Exists(definitionFiles.First().FullName) == false ||
                    File.Exists(featureFile.First().FullName) == false ||
                    File.Exists(l1HintFile.First().FullName) == false ||
                    File.Exists(l2NodeFile.First().FullName) == false)
                {
                    return string.Empty;
                }

                // Example: "-v \"<install>\\dnn-sample.xml\" \"<local>\\MLFile.csv\"" followed by
                // feature_df.csv, l1_wb.csv and l2_wb.csv, each quoted, in that fixed order.
                return $"-v \"{definitionFiles.First().FullName}\" \"{mlFile}\" \"{featureFile.First().FullName}\" \"{l1HintFile.First().FullName}\" \"{l2NodeFile.First().FullName}\"";
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to get process arguments", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends one event tagged SmartPower-Charge that carries the old and new mode names. A
        /// missing router or telemetry service makes the send a no-op, and exceptions are logged
        /// and swallowed.
        /// </summary>
        private void SendTelemetry(string oldChargeMode, string newChargeMode)
        {
            try
            {
                string currentMode = Enum.Parse(typeof(ChargingModes), PersistentSettings.lastChargingModeSet.ToString()).ToString();

                var eventTag = new EventTag("SmartPower-Charge");

                // send telemetry info
                var eventAttributes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("ValueFrom", oldChargeMode),
                    new KeyValuePair<string, string>("ValueTo", newChargeMode)
                };

                Plugin<DynamicCharge>.Instance.CommandRouter?.Get<ITelemetry>()?.Send(new ComplexEvent(eventTag, eventAttributes));
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(DynamicChargeController)}: Unable to send telemetry", ex);
            }
        }
    }
}

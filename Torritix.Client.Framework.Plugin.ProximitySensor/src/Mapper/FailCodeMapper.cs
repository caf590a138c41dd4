/*
 * Translates a failure reported for one of three services (HSA, CHS, IPS) into the plugin's
 * contract-level failure values. ServiceFailCode records the failure as a side effect, replacing
 * the running plugin's ProximityPluginState with a soft dependency failure. The two
 * ServiceFailResult overloads instead build and return a settings-change failure result, one of
 * them carrying a displayable value. All three pick their output with a nested switch, first on
 * service type and then on reason, and catch any exception by logging it through the shared class
 * logger without rethrowing. Apart from that logger the class holds no state, so the methods can
 * be called in any order.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using System;
using System.Diagnostics.CodeAnalysis;
using static Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants.FailReason;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Mapper
{
    /// <summary>
    /// The attribute keeps these members out of code-coverage figures; the class is static, so it
    /// is never instantiated and is used only through its static methods.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class FailCodeMapper
    {
        /// <summary>
        /// One logger shared by all three methods, created when the type is first used; each catch
        /// block writes to it with the plugin identity prefixed to the message.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(FailCodeMapper));

        /// <summary>
        /// Records a service failure on the plugin by assigning a new soft dependency failure state
        /// chosen by service type and reason; nothing is returned, so callers see the outcome only
        /// through ProximityPluginState. Example: (ServiceType.IPS, ServiceStopFailed) sets the
        /// state to SoftDependencyFailure(DependencyFailCode.IPSServiceStopFailed). Combinations
        /// with no case, such as a service type other than HSA, CHS or IPS, or a reason other than
        /// the four handled, leave the current state untouched, unlike ServiceFailResult, which
        /// always falls back to a result.
        /// </summary>
        public static void ServiceFailCode(ServiceType serviceType, FailReason failReason)
        {
            // The try covers reading the plugin singleton and building the new state; if either
            // throws, the exception is logged and the previous state stays in place.
            try
            {
                switch(serviceType)
                {
                    case ServiceType.HSA:
                        // The bare reason labels here come from the static import of FailReason, a
                        // different enum from the ChangeResultFailReason used by the two
                        // ServiceFailResult overloads.
                        switch (failReason)
                        {
                            case ServiceStartFailed:
                                // Every branch overwrites the state on the shared Plugin
                                // singleton, so the most recent call wins; nothing is merged with
                                // an earlier failure state.
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.HSAServiceStartFailed);

                                break;
                            case ServiceStopFailed:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.HSAServiceStopFailed);

                                break;
                            case ServiceNotRunning:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.HSAServiceNotRunning);

                                break;
                            case ServiceUnavailable:
                                // Here ServiceUnavailable maps to the service's NotAvailable
                                // dependency code, whereas ServiceFailResult maps the similarly
                                // named ChangeResultFailReason value to the service's Failed code.
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.HSAServiceNotAvailable);

                                break;
                        }
                        // Reaching this break without a matching inner case is a silent no-op: no
                        // state is written and nothing is logged.
                        break;
                    case ServiceType.CHS:
                        switch (failReason)
                        {
                            case ServiceStartFailed:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.CHSServiceStartFailed);

                                break;
                            case ServiceStopFailed:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.CHSServiceStopFailed);

                                break;
                            case ServiceNotRunning:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.CHSServiceNotRunning);

                                break;
                            case ServiceUnavailable:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.CHSServiceNotAvailable);

                                break;
                        }
                        break;
                    case ServiceType.IPS:
                        switch (failReason)
                        {
                            case ServiceStartFailed:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.IPSServiceStartFailed);

                                break;
                            case ServiceStopFailed:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.IPSServiceStopFailed);

                                break;
                            case ServiceNotRunning:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.IPSServiceNotRunning);

                                break;
                            case ServiceUnavailable:
                                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.IPSServiceNotAvailable);

                                break;
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // The message text is the same in all three catch blocks, so the exception's stack
                // trace is what shows which method failed.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in ServiceFailCodeMapping() method.", ex);
            }
        }
        /// <summary>
        /// Returns a settings-change failure for a service and reason. Only ServiceStopped,
        /// ServiceVersionIncompatible, ServiceRecoveryInProgress and ServiceUnavailable produce
        /// codes specific to the service; the presence-detection reasons map to the same shared
        /// codes whichever service is named. Example: (CHS, ServiceUnavailable) returns
        /// Fail(CHSServiceFailed), while (IPS, PresenceDetectionSetOptionsError) returns
        /// Fail(PresenceDetectionSetOptionsError), the same as for HSA or CHS. Unmatched inputs and
        /// caught exceptions both end in Fail(ServiceFailed).
        /// </summary>
        public static Contract.Result ServiceFailResult(ServiceType serviceType, ChangeResultFailReason failReason)
        {
            try
            {
                // Each matched case returns directly; a break is reached only when the inner
                // switch finds no case, and control then drops past the catch to the fallback
                // return.
                switch (serviceType)
                {
                    case ServiceType.HSA:
                        switch (failReason)
                        {
                            case ChangeResultFailReason.ServiceStopped:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceStopped);
                            case ChangeResultFailReason.ServiceVersionIncompatible:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceIncompatible);
                            case ChangeResultFailReason.ServiceRecoveryInProgress:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceRecoveryInProgress);
                            case ChangeResultFailReason.ServiceUnavailable:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceFailed);
                            case ChangeResultFailReason.PresenceDetectionEnableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionEnableError);
                            case ChangeResultFailReason.PresenceDetectionDisableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionDisableError);
                            case ChangeResultFailReason.PresenceDetectionGetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionGetOptionsError);
                            case ChangeResultFailReason.PresenceDetectionSetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionSetOptionsError);
                            // A generic operation failure is not tied to a service, so it returns
                            // the plain ServiceFailed code, the same value the fallback produces.
                            case ChangeResultFailReason.PresenceDetectionOperationFailed:
                                return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed);
                            // Only this two-argument overload has a case for
                            // PresenceDetectionHasNoInternalSensor; the overload taking a display
                            // value does not list it.
                            case ChangeResultFailReason.PresenceDetectionHasNoInternalSensor:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionInternalSensorError);
                        }
                        // An HSA reason with no case ends here and leaves both switches and the
                        // try, landing on the fallback return.
                        break;
                    case ServiceType.CHS:
                        switch (failReason)
                        {
                            case ChangeResultFailReason.ServiceStopped:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceStopped);
                            case ChangeResultFailReason.ServiceVersionIncompatible:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceIncompatible);
                            case ChangeResultFailReason.ServiceRecoveryInProgress:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceRecoveryInProgress);
                            case ChangeResultFailReason.ServiceUnavailable:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceFailed);
                            case ChangeResultFailReason.PresenceDetectionEnableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionEnableError);
                            case ChangeResultFailReason.PresenceDetectionDisableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionDisableError);
                            case ChangeResultFailReason.PresenceDetectionGetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionGetOptionsError);
                            case ChangeResultFailReason.PresenceDetectionSetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionSetOptionsError);
                            case ChangeResultFailReason.PresenceDetectionOperationFailed:
                                return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed);
                            case ChangeResultFailReason.PresenceDetectionHasNoInternalSensor:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionInternalSensorError);
                        }
                        break;
                    case ServiceType.IPS:
                        switch (failReason)
                        {
                            case ChangeResultFailReason.ServiceStopped:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceStopped);
                            case ChangeResultFailReason.ServiceVersionIncompatible:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceIncompatible);
                            case ChangeResultFailReason.ServiceRecoveryInProgress:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceRecoveryInProgress);
                            case ChangeResultFailReason.ServiceUnavailable:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceFailed);
                            case ChangeResultFailReason.PresenceDetectionEnableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionEnableError);
                            case ChangeResultFailReason.PresenceDetectionDisableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionDisableError);
                            case ChangeResultFailReason.PresenceDetectionGetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionGetOptionsError);
                            case ChangeResultFailReason.PresenceDetectionSetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionSetOptionsError);
                            case ChangeResultFailReason.PresenceDetectionOperationFailed:
                                return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed);
                            case ChangeResultFailReason.PresenceDetectionHasNoInternalSensor:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionInternalSensorError);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // After logging, control continues to the fallback return below instead of
                // rethrowing, so callers always get a failure result rather than an exception from
                // the mapping itself.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in ServiceFailCodeMapping() method.", ex);   
            }
            // Fallback for a service type or reason with no case, and for any exception caught
            // above. Example: ServiceType.HSA with a ChangeResultFailReason value not listed in
            // its switch returns Fail(ServiceFailed), the same as a generic operation failure.
            return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed);
        }

        /// <summary>
        /// Same mapping as the two-argument overload, but each matched case passes displayValue to
        /// SettingsChangeResult.Fail so the result carries it. Example: (HSA,
        /// ServiceRecoveryInProgress, v) returns Fail(HSAServiceRecoveryInProgress, v).
        /// PresenceDetectionHasNoInternalSensor has no case here, so for every service it reaches
        /// the fallback and yields Fail(ServiceFailed) without the display value, where the other
        /// overload returns PresenceDetectionInternalSensorError.
        /// </summary>
        public static Contract.Result ServiceFailResult(ServiceType serviceType, ChangeResultFailReason failReason, Contract.Settings.DisplayableValue<string> displayValue)
        {
            try
            {
                // Case order inside each switch does not affect the result: every label is a
                // distinct enum constant and every matched case returns immediately.
                switch (serviceType)
                {
                    case ServiceType.HSA:
                        switch (failReason)
                        {
                            case ChangeResultFailReason.ServiceStopped:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceStopped, displayValue);
                            case ChangeResultFailReason.ServiceVersionIncompatible:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceIncompatible, displayValue);
                            case ChangeResultFailReason.ServiceRecoveryInProgress:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceRecoveryInProgress, displayValue);
                            case ChangeResultFailReason.ServiceUnavailable:
                                return SettingsChangeResult.Fail(Contract.FailCode.HSAServiceFailed, displayValue);
                            case ChangeResultFailReason.PresenceDetectionEnableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionEnableError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionDisableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionDisableError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionGetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionGetOptionsError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionSetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionSetOptionsError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionOperationFailed:
                                // As in the other overload, a generic operation failure is shared
                                // across services; it keeps the display value but uses the plain
                                // ServiceFailed code.
                                return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed, displayValue);
                        }
                        // An HSA reason with no case, including
                        // PresenceDetectionHasNoInternalSensor, breaks out to the fallback below.
                        break;
                    case ServiceType.CHS:
                        switch (failReason)
                        {
                            case ChangeResultFailReason.ServiceStopped:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceStopped, displayValue);
                            case ChangeResultFailReason.ServiceVersionIncompatible:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceIncompatible, displayValue);
                            case ChangeResultFailReason.ServiceRecoveryInProgress:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceRecoveryInProgress, displayValue);
                            case ChangeResultFailReason.ServiceUnavailable:
                                return SettingsChangeResult.Fail(Contract.FailCode.CHSServiceFailed, displayValue);
                            case ChangeResultFailReason.PresenceDetectionEnableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionEnableError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionDisableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionDisableError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionGetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionGetOptionsError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionSetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionSetOptionsError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionOperationFailed:
                                return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed, displayValue);
                        }
                        break;
                    // IPS mirrors the HSA and CHS branches; only the four service-specific codes
                    // change, and the presence-detection codes are identical across all three
                    // services.
                    case ServiceType.IPS:
                        switch (failReason)
                        {
                            case ChangeResultFailReason.ServiceStopped:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceStopped, displayValue);
                            case ChangeResultFailReason.ServiceVersionIncompatible:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceIncompatible, displayValue);
                            case ChangeResultFailReason.ServiceRecoveryInProgress:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceRecoveryInProgress, displayValue);
                            case ChangeResultFailReason.ServiceUnavailable:
                                return SettingsChangeResult.Fail(Contract.FailCode.IPSServiceFailed, displayValue);
                            case ChangeResultFailReason.PresenceDetectionEnableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionEnableError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionDisableError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionDisableError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionGetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionGetOptionsError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionSetOptionsError:
                                return SettingsChangeResult.Fail(Contract.FailCode.PresenceDetectionSetOptionsError, displayValue);
                            case ChangeResultFailReason.PresenceDetectionOperationFailed:
                                return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed, displayValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logging and then falling through means a failure inside the mapping looks to the
                // caller like a generic service failure without the display value.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in ServiceFailCodeMapping() method.", ex);
            }
            // The fallback calls the one-argument Fail, so displayValue is dropped whenever no
            // case matched or an exception was caught; callers that need the value on the result
            // must not rely on this path.
            return SettingsChangeResult.Fail(Contract.FailCode.ServiceFailed);
        }
    }
}

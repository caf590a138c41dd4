/*
 * Event name strings. Back is a compile-time constant while the rest are static readonly fields,
 * so only Back can appear in switch cases or attribute arguments, and it is inlined into
 * referencing assemblies. Some names differ from their values, such as SurveyReceiveSuccess
 * holding "SurveyReceivedSuccessfully", so match stored events by the field's value, not its name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Telemetry
{
    [ExcludeFromCodeCoverage]
    public static class PlatinumEventTag
    {
        public const string Back = "Back";
        public static readonly string AppEntry = "AppEntry";
        public static readonly string AppExit = "AppExit";
        public static readonly string RegisterFailed = "RegisterFailed";
        public static readonly string AppConfigCallFailed = "AppConfigCallFailed";
        public static readonly string OCD = "OCD";
        public static readonly string SurveyReceiveSuccess = "SurveyReceivedSuccessfully";
        public static readonly string SurveyReceiveFailure = "SurveyReceiveFailure";
        public static readonly string NotificationFailed = "NotificationFailed";
        public static readonly string NotificationManuallyClosed = "NotificationManuallyClosed";
        public static readonly string SurveySubmitSuccess = "SurveySubmitSuccess";
        public static readonly string SurveySubmitFailure = "SurveySubmitFailure";
        public static readonly string RegisterSuccess = "RegisterSuccess";
        public static readonly string AppConfigCallSucess = "AppConfigCallSucess";
    }
}

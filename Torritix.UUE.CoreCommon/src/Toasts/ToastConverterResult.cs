/*
 * Bundles a toast's contract, friendly name, XML payload, bind values and optional notification
 * data. The constructor stores the dictionaries by reference, so later changes made by the caller
 * remain visible through this object.
 */
namespace Torritix.UUE.CoreCommon.Toasts
{
    public class ToastConverterResult
    {
        public ToastConverterResult(string contract, string friendlyName, string toastXmlPayload, Dictionary<string, string> bindValues, Dictionary<string, string>? toastNotificationData = null)
        {
            this.Contract = contract;
            this.FriendlyName = friendlyName;
            this.ToastXmlPayload = toastXmlPayload;
            this.BindValues = bindValues;
            this.ToastNotificationData = toastNotificationData;
        }

        public string Contract { get; }

        public string FriendlyName { get; }

        public string ToastXmlPayload { get; }

        public Dictionary<string, string> BindValues { get; }

        /// <summary>
        /// Null when the optional constructor argument is omitted.
        /// </summary>
        public Dictionary<string, string>? ToastNotificationData { get; }
    }
}

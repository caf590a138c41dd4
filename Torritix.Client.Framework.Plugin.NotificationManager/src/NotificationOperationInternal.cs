/*
 * Extends the shared notification operation with the content it was created from, so the full set
 * can be serialized with Newtonsoft.Json and read back. The content is kept both as a default and
 * as per-culture variants. Each public constructor matches one kind of operation: it forwards the
 * default content to the base constructor and stores it, with its localized dictionary, in the
 * matching Default and Localized properties, leaving the properties of other kinds null. The
 * protected parameterless constructor and protected setters let Newtonsoft.Json rebuild an
 * instance from JSON.
 */
using System.Globalization;
using Newtonsoft.Json;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    public class NotificationOperationInternal : NotificationOperation, INotificationOperationInternal
    {
        /// <summary>
        /// Each Default property holds the content handed to the base constructor. A given
        /// constructor fills only one kind, except that bind values are kept alongside an XML
        /// payload.
        /// </summary>
        [JsonProperty]
        public BodyParameters? DefaultBodyParameters { get; protected set; }
        [JsonProperty]
        public NewNotificationWithButtonsParameters? DefaultNewNotificationWithButtonsParameters { get; protected set; }
        [JsonProperty]
        public NewProgressBarParameters? DefaultNewProgressBarParameters { get; protected set; }
        [JsonProperty]
        public NewProgressBarWithButtonsParameters? DefaultNewProgressBarWithButtonsParameters { get; protected set; }
        [JsonProperty]
        public UpdateProgressBarParameters? DefaultUpdateProgressBarParameters { get; protected set; }
        [JsonProperty]
        public string? DefaultXmlPayload { get; protected set; }
        [JsonProperty]
        public Dictionary<string, string>? DefaultBindValues { get; protected set; }
        /// <summary>
        /// Each Localized dictionary maps a culture to that culture's version of the content. A
        /// culture may map to null, and the dictionary itself is null when no localized content was
        /// passed.
        /// </summary>
        [JsonProperty]
        public Dictionary<CultureInfo, BodyParameters?>? LocalizedBodyParameters { get; protected set; }
        [JsonProperty]
        public Dictionary<CultureInfo, NewNotificationWithButtonsParameters?>? LocalizedNewNotificationWithButtonsParameters { get; protected set; }
        [JsonProperty]
        public Dictionary<CultureInfo, NewProgressBarParameters?>? LocalizedNewProgressBarParameters { get; protected set; }
        [JsonProperty]
        public Dictionary<CultureInfo, NewProgressBarWithButtonsParameters?>? LocalizedNewProgressBarWithButtonsParameters { get; protected set; }
        [JsonProperty]
        public Dictionary<CultureInfo, UpdateProgressBarParameters?>? LocalizedUpdateProgressBarParameters { get; protected set; }
        [JsonProperty]
        public Dictionary<CultureInfo, string?>? LocalizedXmlPayload { get; protected set; }
        [JsonProperty]
        public Dictionary<CultureInfo, Dictionary<string, string>?>? LocalizedBindValues { get; protected set; }

        /// <summary>
        /// Reserved for Newtonsoft.Json, which then fills the [JsonProperty] properties through
        /// their protected setters.
        /// </summary>
        [JsonConstructor]
        protected NotificationOperationInternal()
        {
        }

        /// <summary>
        /// Body notification: bodyParameters may be null, and it is both passed to the base and
        /// kept as DefaultBodyParameters.
        /// </summary>
        public NotificationOperationInternal(NotificationParameters notificationParameters, BodyParameters? bodyParameters, NotificationDuration notificationDuration, Dictionary<CultureInfo, BodyParameters?>? localizedBodyParameters, DateTime? createDateTime = null)
            : base(notificationParameters, bodyParameters, notificationDuration, createDateTime)
        {
            DefaultBodyParameters = bodyParameters;
            LocalizedBodyParameters = localizedBodyParameters;
        }
        /// <summary>
        /// The buttons, new progress bar and progress bar with buttons constructors follow the same
        /// pattern, with a non-nullable default parameter.
        /// </summary>
        public NotificationOperationInternal(NotificationParameters notificationParameters, NewNotificationWithButtonsParameters parameters, NotificationDuration notificationDuration, Dictionary<CultureInfo, NewNotificationWithButtonsParameters?>? localizedNewNotificationWithButtonsParameters, DateTime? createDateTime = null)
            : base(notificationParameters, parameters, notificationDuration, createDateTime)
        {
            DefaultNewNotificationWithButtonsParameters = parameters;
            LocalizedNewNotificationWithButtonsParameters = localizedNewNotificationWithButtonsParameters;
        }

        public NotificationOperationInternal(NotificationParameters notificationParameters, NewProgressBarParameters parameters, NotificationDuration notificationDuration, Dictionary<CultureInfo, NewProgressBarParameters?>? localizedNewProgressBarParameters, DateTime? createDateTime = null)
            : base(notificationParameters, parameters, notificationDuration, createDateTime)
        {
            DefaultNewProgressBarParameters = parameters;
            LocalizedNewProgressBarParameters = localizedNewProgressBarParameters;
        }

        public NotificationOperationInternal(NotificationParameters notificationParameters, NewProgressBarWithButtonsParameters parameters, NotificationDuration notificationDuration, Dictionary<CultureInfo, NewProgressBarWithButtonsParameters?>? localizedNewProgressBarWithButtonsParameters, DateTime? createDateTime = null)
            : base(notificationParameters, parameters, notificationDuration, createDateTime)
        {
            DefaultNewProgressBarWithButtonsParameters = parameters;
            LocalizedNewProgressBarWithButtonsParameters = localizedNewProgressBarWithButtonsParameters;
        }
        /// <summary>
        /// Progress bar update: unlike the other content kinds it takes no NotificationDuration,
        /// and it calls the base overload without one.
        /// </summary>
        public NotificationOperationInternal(NotificationParameters notificationParameters, UpdateProgressBarParameters parameters, Dictionary<CultureInfo, UpdateProgressBarParameters?>? localizedUpdateProgressBarParameters, DateTime? createDateTime = null)
            : base(notificationParameters, parameters, createDateTime)
        {
            DefaultUpdateProgressBarParameters = parameters;
            LocalizedUpdateProgressBarParameters = localizedUpdateProgressBarParameters;
        }

        /// <summary>
        /// XML payload notification: the payload and optional bind values go to the base, and both
        /// are kept with their per-culture dictionaries.
        /// </summary>
        public NotificationOperationInternal(NotificationParameters notificationParameters, string? xmlPayload, NotificationDuration notificationDuration, Dictionary<CultureInfo, string?>? localizedXmlPayload, Dictionary<string, string>? bindValues = null, Dictionary<CultureInfo, Dictionary<string, string>?>? localizedBindValues = null, DateTime? createDateTime = null)
            : base(notificationParameters, xmlPayload, notificationDuration, bindValues, createDateTime)
        {
            DefaultXmlPayload = xmlPayload;
            DefaultBindValues = bindValues;
            LocalizedXmlPayload = localizedXmlPayload;
            LocalizedBindValues = localizedBindValues;
        }

        /// <summary>
        /// Bind values only: no payload or duration is given, so only DefaultBindValues and
        /// LocalizedBindValues are set here.
        /// </summary>
        public NotificationOperationInternal(NotificationParameters notificationParameters, Dictionary<string, string>? bindValues, Dictionary<CultureInfo, Dictionary<string, string>?>? localizedBindValues, DateTime? createDateTime = null)
            : base(notificationParameters, bindValues, createDateTime)
        {
            DefaultBindValues = bindValues;
            LocalizedBindValues = localizedBindValues;
        }
    }
}

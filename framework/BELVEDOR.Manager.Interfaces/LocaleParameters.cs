using System;
using System.Collections.Generic;
using System.Globalization;

namespace BELVEDOR.Manager.Interfaces
{
    // The localised contents of the notification requests that service plugins hand the notification manager:
    // the default content and the content per culture.

    [Serializable]
    public class LocaleBodyParameters
    {
        public LocaleBodyParameters(BodyParameters defaultBodyParameters, Dictionary<CultureInfo, BodyParameters?>? localizedBodyParameters = null)
        {
            DefaultBodyParameters = defaultBodyParameters;
            LocalizedBodyParameters = localizedBodyParameters;
        }

        public BodyParameters DefaultBodyParameters { get; }

        public Dictionary<CultureInfo, BodyParameters?>? LocalizedBodyParameters { get; }
    }

    [Serializable]
    public class LocaleNewNotificationWithButtonsParameters
    {
        public LocaleNewNotificationWithButtonsParameters(NewNotificationWithButtonsParameters defaultParameters, Dictionary<CultureInfo, NewNotificationWithButtonsParameters?>? localizedParameters = null)
        {
            DefaultNewNotificationWithButtonsParameters = defaultParameters;
            LocalizedNewNotificationWithButtonsParameters = localizedParameters;
        }

        public NewNotificationWithButtonsParameters DefaultNewNotificationWithButtonsParameters { get; }

        public Dictionary<CultureInfo, NewNotificationWithButtonsParameters?>? LocalizedNewNotificationWithButtonsParameters { get; }
    }

    [Serializable]
    public class LocaleNewProgressBarParameters
    {
        public LocaleNewProgressBarParameters(NewProgressBarParameters defaultParameters, Dictionary<CultureInfo, NewProgressBarParameters?>? localizedParameters = null)
        {
            DefaultNewProgressBarParameters = defaultParameters;
            LocalizedNewProgressBarParameters = localizedParameters;
        }

        public NewProgressBarParameters DefaultNewProgressBarParameters { get; }

        public Dictionary<CultureInfo, NewProgressBarParameters?>? LocalizedNewProgressBarParameters { get; }
    }

    [Serializable]
    public class LocaleNewProgressBarWithButtonsParameters
    {
        public LocaleNewProgressBarWithButtonsParameters(NewProgressBarWithButtonsParameters defaultParameters, Dictionary<CultureInfo, NewProgressBarWithButtonsParameters?>? localizedParameters = null)
        {
            DefaultNewProgressBarWithButtonsParameters = defaultParameters;
            LocalizedNewProgressBarWithButtonsParameters = localizedParameters;
        }

        public NewProgressBarWithButtonsParameters DefaultNewProgressBarWithButtonsParameters { get; }

        public Dictionary<CultureInfo, NewProgressBarWithButtonsParameters?>? LocalizedNewProgressBarWithButtonsParameters { get; }
    }

    [Serializable]
    public class LocaleUpdateProgressBarParameters
    {
        public LocaleUpdateProgressBarParameters(UpdateProgressBarParameters defaultParameters, Dictionary<CultureInfo, UpdateProgressBarParameters?>? localizedParameters = null)
        {
            DefaultUpdateProgressBarParameters = defaultParameters;
            LocalizedUpdateProgressBarParameters = localizedParameters;
        }

        public UpdateProgressBarParameters DefaultUpdateProgressBarParameters { get; }

        public Dictionary<CultureInfo, UpdateProgressBarParameters?>? LocalizedUpdateProgressBarParameters { get; }
    }

    [Serializable]
    public class LocaleNewNotificationFromMetaData
    {
        public LocaleNewNotificationFromMetaData(string? defaultXmlPayload, Dictionary<CultureInfo, string?>? localizedXmlPayload, Dictionary<string, string>? defaultBindValues, Dictionary<CultureInfo, Dictionary<string, string>?>? localizedBindValues)
        {
            DefaultXmlPayload = defaultXmlPayload;
            LocalizedXmlPayload = localizedXmlPayload;
            DefaultBindValues = defaultBindValues;
            LocalizedBindValues = localizedBindValues;
        }

        public string? DefaultXmlPayload { get; }

        public Dictionary<CultureInfo, string?>? LocalizedXmlPayload { get; }

        public Dictionary<string, string>? DefaultBindValues { get; }

        public Dictionary<CultureInfo, Dictionary<string, string>?>? LocalizedBindValues { get; }
    }

    [Serializable]
    public class LocaleUpdateNotificationFromMetaData
    {
        public LocaleUpdateNotificationFromMetaData(Dictionary<string, string>? defaultBindValues, Dictionary<CultureInfo, Dictionary<string, string>?>? localizedBindValues)
        {
            DefaultBindValues = defaultBindValues;
            LocalizedBindValues = localizedBindValues;
        }

        public Dictionary<string, string>? DefaultBindValues { get; }

        public Dictionary<CultureInfo, Dictionary<string, string>?>? LocalizedBindValues { get; }
    }
}

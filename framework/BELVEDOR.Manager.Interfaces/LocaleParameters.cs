using System;

namespace BELVEDOR.Manager.Interfaces
{
    // The localised contents of the notification requests that service plugins hand the notification manager.

    [Serializable]
    public class LocaleBodyParameters
    {
    }

    [Serializable]
    public class LocaleNewNotificationWithButtonsParameters
    {
    }

    [Serializable]
    public class LocaleNewProgressBarParameters
    {
    }

    [Serializable]
    public class LocaleNewProgressBarWithButtonsParameters
    {
    }

    [Serializable]
    public class LocaleUpdateProgressBarParameters
    {
    }

    [Serializable]
    public class LocaleNewNotificationFromMetaData
    {
    }

    [Serializable]
    public class LocaleUpdateNotificationFromMetaData
    {
    }
}

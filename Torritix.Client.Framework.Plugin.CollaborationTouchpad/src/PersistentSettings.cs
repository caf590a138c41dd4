/*
 * Holds the touchpad plugin's persisted values as static properties on a
 * Config<PersistentSettings> base. Each getter calls the inherited Get with a default and the
 * property's own name, and each setter calls Set with that same name. Names come from nameof, so
 * renaming a property changes the string both calls receive. ProxySettings reads and writes
 * MultipleZoomCallOSDPopped here directly.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using System;

namespace RalveZa.Plugin.CollaborationTouchpadPlugin
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// Get receives true as the default here, as it does for the other button flags and for
        /// AutoBrightness.
        /// </summary>
        public static ConfigValue<bool> ChatIndication
        {
            get
            {
                return Get(true, nameof(ChatIndication));
            }
            set
            {
                Set(value, nameof(ChatIndication));
            }
        }

        public static ConfigValue<bool> MicrophoneButton
        {
            get
            {
                return Get(true, nameof(MicrophoneButton));
            }
            set
            {
                Set(value, nameof(MicrophoneButton));
            }
        }

        public static ConfigValue<bool> ShareButton
        {
            get
            {
                return Get(true, nameof(ShareButton));
            }
            set
            {
                Set(value, nameof(ShareButton));
            }
        }

        public static ConfigValue<bool> ChatButton
        {
            get
            {
                return Get(true, nameof(ChatButton));
            }
            set
            {
                Set(value, nameof(ChatButton));
            }
        }

        public static ConfigValue<bool> CameraButton
        {
            get
            {
                return Get(true, nameof(CameraButton));
            }
            set
            {
                Set(value, nameof(CameraButton));
            }
        }

        /// <summary>
        /// ButtonDoubleTap defaults to false. The ButtonMode proxy item also maps true to double
        /// click, but it talks to the agent wrapper and does not read or write this value.
        /// </summary>
        public static ConfigValue<bool> ButtonDoubleTap
        {
            get
            {
                return Get(false, nameof(ButtonDoubleTap));
            }
            set
            {
                Set(value, nameof(ButtonDoubleTap));
            }
        }

        public static ConfigValue<bool> MultipleZoomCallOSDPopped
        {
            get
            {
                return Get(false, nameof(MultipleZoomCallOSDPopped));
            }
            set
            {
                Set(value, nameof(MultipleZoomCallOSDPopped));
            }
        }

        public static ConfigValue<DateTime> DiscoverabilityDisplayTime
        {
            get
            {
                // DateTime.MinValue is the default passed to Get, so a reading equal to
                // DateTime.MinValue means the default, unless that exact value was stored.
                return Get(DateTime.MinValue, nameof(DiscoverabilityDisplayTime));
            }
            set
            {
                Set(value, nameof(DiscoverabilityDisplayTime));
            }
        }
        


        public static ConfigValue<bool> AutoBrightness
        {
            get
            {
                return Get(true, nameof(AutoBrightness));
            }
            set
            {
                Set(value, nameof(AutoBrightness));
            }
        }

        public static ConfigValue<LedBrightnessLevel> BrightnessLLevel
        {
            get
            {
                // The name passed is "BrightnessLLevel" via nameof, which differs from the
                // "BrightnessLevel" name of the proxy item. That proxy item goes through the
                // plugin instance rather than this property; the default here is Full.
                return Get(LedBrightnessLevel.Full, nameof(BrightnessLLevel));
            }
            set
            {
                Set(value, nameof(BrightnessLLevel));
            }
        }
        public static ConfigValue<int> CtpOnBoardingToastPopUpCount
        {
            get
            {
                // This counter defaults to 0, and the setter stores whatever int it is given, with
                // no bound checked here.
                return Get(0, nameof(CtpOnBoardingToastPopUpCount));
            }
            set
            {
                Set(value, nameof(CtpOnBoardingToastPopUpCount));
            }
        }

    }
}

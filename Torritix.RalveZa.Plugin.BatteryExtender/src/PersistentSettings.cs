/*
 * Static typed configuration values that keep plugin state across runs, each getter supplying a
 * fallback to Get. SetPersonaState copies prior setting values into the matching fields when
 * called with saveOldState true; for string settings SetStateCommon finds the property by name
 * through reflection, so renaming one of those properties makes its save fail. PersonaSettings
 * reads and sets notifiedUserOfPowerChange to toast once, and ProxySettings reports
 * overridePersona, or personaDetected when the override is None.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace RalveZa.Plugin.BatteryExtender
{
    public sealed class PersistentSettings : Config<PersistentSettings>
    {
        public static ConfigValue<string> lastPowerEvent { get { return Get("AC"); } set { Set(value); } }
        public static ConfigValue<int> retryCount { get { return Get(0); } set { Set(value); } }
        public static ConfigValue<Persona> personaDetected { get { return Get(Persona.None); } set { Set(value); } }
        public static ConfigValue<Persona> lastPersonaSet { get { return Get(Persona.None); } set { Set(value); } }
        public static ConfigValue<uint> batterySaverState { get { return Get((uint)20); } set { Set(value); } }
        public static ConfigValue<string> usttMode { get { return Get(""); } set { Set(value); } }
        public static ConfigValue<bool> locationState { get { return Get(true); } set { Set(value); } }
        public static ConfigValue<string> videoPlaybackState { get { return Get(""); } set { Set(value); } }
        public static ConfigValue<string> playingVideoState { get { return Get(""); } set { Set(value); } }
        public static ConfigValue<bool> blueToothState { get { return Get(false); } set { Set(value); } }
        public static ConfigValue<string> intelGfxPowerPlanState { get { return Get(""); } set { Set(value); } }
        public static ConfigValue<string> amdPowerPlayPowerPlanState { get { return Get(""); } set { Set(value); } }
        public static ConfigValue<bool> notifiedUserOfPowerChange { get { return Get(false); } set { Set(value); } }
        public static ConfigValue<Persona> overridePersona { get { return Get(Persona.None); } set { Set(value); } }
    }
}

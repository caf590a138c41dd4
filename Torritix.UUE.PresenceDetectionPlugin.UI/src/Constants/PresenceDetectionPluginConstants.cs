/*
 * Holds the shared string constants of the presence detection UI: the plugin's ID and tile icon
 * path data, the feature names that view models use to mark which feature a consent or toggle
 * request belongs to, log tags, view model names and a registry subkey path.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.UI.Constants
{
    /// <summary>
    /// All members are const fields, so each value is compiled into the code that uses it, and
    /// changing one means rebuilding those users.
    /// </summary>
    public class PresenceDetectionPluginConstants
    {

        /// <summary>
        /// Presence detection plugin ID
        /// </summary>        
        public const string PresenceDetectionPluginId = "{BF12973D-1DE0-47DE-B98A-ECA168E766DF}";

        /// <summary>
        /// Tile icons
        /// </summary>
        public const string PresenceDetectionPluginTileIconPath = "M22.3872 22.395H18.3972V24H23.9922V18.405H22.3872V22.395Z M1.59719 18.405H-0.0078125V24H5.58719V22.395H1.59719V18.405Z M1.59719 1.605H5.58719V0H-0.0078125V5.595H1.59719V1.605Z M18.3972 0V1.605H22.3872V5.595H23.9922V0H18.3972Z M15.5958 16.0531H8.27877C8.53263 15.3711 8.96052 14.7623 9.52268 14.2832C8.93016 13.9874 8.3924 13.5986 7.93121 13.1327C6.93128 14.2028 6.29304 15.5428 6.10194 16.9735L5.99219 18H17.9922L17.8824 16.9735C17.6846 15.5447 17.0473 14.2065 16.0532 13.1327C15.5884 13.5947 15.0513 13.9829 14.4617 14.2832C14.9822 14.7757 15.3713 15.383 15.5958 16.0531Z M11.9007 12.9027C12.6062 12.9027 13.2959 12.7002 13.8825 12.321C14.4691 11.9418 14.9263 11.4027 15.1963 10.7721C15.4663 10.1414 15.5369 9.4475 15.3993 8.77801C15.2616 8.10852 14.9219 7.49355 14.423 7.01087C13.9242 6.52819 13.2886 6.19949 12.5966 6.06632C11.9047 5.93315 11.1875 6.0015 10.5357 6.26272C9.88387 6.52394 9.32677 6.96631 8.93481 7.53387C8.54286 8.10144 8.33365 8.76872 8.33365 9.45133C8.35684 10.3596 8.7401 11.2245 9.4041 11.8669C10.0681 12.5094 10.962 12.8802 11.9007 12.9027ZM11.9007 7.89381C12.2191 7.89381 12.5303 7.98515 12.7951 8.1563C13.0598 8.32744 13.2661 8.57069 13.3879 8.85529C13.5098 9.13989 13.5417 9.45306 13.4795 9.75519C13.4174 10.0573 13.2641 10.3348 13.039 10.5527C12.8139 10.7705 12.527 10.9188 12.2148 10.9789C11.9025 11.039 11.5788 11.0082 11.2847 10.8903C10.9906 10.7724 10.7391 10.5728 10.5623 10.3166C10.3854 10.0605 10.291 9.75938 10.291 9.45133C10.291 9.03825 10.4606 8.64209 10.7625 8.35C11.0643 8.0579 11.4738 7.89381 11.9007 7.89381Z";

        /// <summary>
        /// The look-away view model writes this into the consent view model's UPDFeature before a
        /// consent or enable request, and acts on the answer only while UPDFeature still equals it.
        /// </summary>
        public const string LOOK_AWAY_DETECT_FEATURE = "LookAwayDetect";

        public const string ONLOOKER_DETECT_FEATURE = "OnLookerDetect";

        public const string WAKE_ON_APPROACH_FEATURE = "WakeOnApproach";

        public const string WALK_AWAY_LOCK_FEATURE = "WalkAwayLock";

        public const string ISCAMERA_BASED_CHECK_FEATURE = "CameraBasedDetection";

        /// <summary>
        /// This refers to ISCAMERA_BASED_CHECK_FEATURE, so both names hold the same string and
        /// compare equal.
        /// </summary>
        public const string UserConsent_CamBasedDetection = ISCAMERA_BASED_CHECK_FEATURE;

        // Log line tags.
        public const string ApplicationNameForLog = "PresenceDetection";

        public const string LayerName = "PresenceDetection UI";

        /// <summary>
        /// nameof yields the identifier itself, so the value is the text PreferencesViewModel, and
        /// renaming the constant changes the value.
        /// </summary>
        public const string PreferencesViewModel = nameof(PreferencesViewModel);

        public const string LookAwayDetectViewModel = nameof(LookAwayDetectViewModel);

        /// <summary>
        /// This is a verbatim string, so each backslash is a literal key separator; the path names
        /// no hive.
        /// </summary>
        public const string WINBIO_ACCOUNT_INFO_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WinBio\AccountInfo";

    }
}

namespace Torritix.Digital.Delivery.Resource {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torritix.Digital.Delivery.Resource.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string ActionButtonGetGuidanceText {
            get {
                return ResourceManager.GetString("ActionButtonGetGuidanceText", resourceCulture);
            }
        }
        public static string ActionButtonInstallText {
            get {
                return ResourceManager.GetString("ActionButtonInstallText", resourceCulture);
            }
        }
        public static string ActionButtonRedeemText {
            get {
                return ResourceManager.GetString("ActionButtonRedeemText", resourceCulture);
            }
        }
        public static byte[] application {
            get {
                object obj = ResourceManager.GetObject("application", resourceCulture);
                return ((byte[])(obj));
            }
        }
        public static string Applications {
            get {
                return ResourceManager.GetString("Applications", resourceCulture);
            }
        }
        public static string ApplicationsViewHeader {
            get {
                return ResourceManager.GetString("ApplicationsViewHeader", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap Arrow_Right {
            get {
                object obj = ResourceManager.GetObject("Arrow_Right", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static System.Drawing.Bitmap Arrow_Right_Black {
            get {
                object obj = ResourceManager.GetObject("Arrow_Right_Black", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string BodyParameterCompletedText {
            get {
                return ResourceManager.GetString("BodyParameterCompletedText", resourceCulture);
            }
        }
        public static string BodyParameterDownloadingText {
            get {
                return ResourceManager.GetString("BodyParameterDownloadingText", resourceCulture);
            }
        }
        public static string BodyParameterDownloadText {
            get {
                return ResourceManager.GetString("BodyParameterDownloadText", resourceCulture);
            }
        }
        public static string BodyParameterTitleText {
            get {
                return ResourceManager.GetString("BodyParameterTitleText", resourceCulture);
            }
        }
        public static string CancelButtonText {
            get {
                return ResourceManager.GetString("CancelButtonText", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap Copy {
            get {
                object obj = ResourceManager.GetObject("Copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string CopyContentText {
            get {
                return ResourceManager.GetString("CopyContentText", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap Torritix_Logo {
            get {
                object obj = ResourceManager.GetObject("Torritix_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string Dismiss {
            get {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }
        public static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap Empty {
            get {
                object obj = ResourceManager.GetObject("Empty", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string EntitlementsListHeaderText {
            get {
                return ResourceManager.GetString("EntitlementsListHeaderText", resourceCulture);
            }
        }
        public static string ErrorViewText {
            get {
                return ResourceManager.GetString("ErrorViewText", resourceCulture);
            }
        }
        public static string GetEntitlementsSuggestionsText {
            get {
                return ResourceManager.GetString("GetEntitlementsSuggestionsText", resourceCulture);
            }
        }
        public static string GetStartedContentText {
            get {
                return ResourceManager.GetString("GetStartedContentText", resourceCulture);
            }
        }
        public static string GetSuggestionButtonTitle {
            get {
                return ResourceManager.GetString("GetSuggestionButtonTitle", resourceCulture);
            }
        }
        public static string GoToMyAppButtonText {
            get {
                return ResourceManager.GetString("GoToMyAppButtonText", resourceCulture);
            }
        }
        public static string GuidanceGroupDescriptionNarratorText {
            get {
                return ResourceManager.GetString("GuidanceGroupDescriptionNarratorText", resourceCulture);
            }
        }
        public static string GuidanceGroupsListViewNarratorText {
            get {
                return ResourceManager.GetString("GuidanceGroupsListViewNarratorText", resourceCulture);
            }
        }
        public static string GuidanceGroupStepListNarratorText {
            get {
                return ResourceManager.GetString("GuidanceGroupStepListNarratorText", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap help_cir {
            get {
                object obj = ResourceManager.GetObject("help_cir", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string HelpAdditionalInfoNarratorText {
            get {
                return ResourceManager.GetString("HelpAdditionalInfoNarratorText", resourceCulture);
            }
        }
        public static string HelpAdditionalInfoText {
            get {
                return ResourceManager.GetString("HelpAdditionalInfoText", resourceCulture);
            }
        }
        public static string HelpLearnText {
            get {
                return ResourceManager.GetString("HelpLearnText", resourceCulture);
            }
        }
        public static string HelpLockerNarratorText {
            get {
                return ResourceManager.GetString("HelpLockerNarratorText", resourceCulture);
            }
        }
        public static string HelpLockerText {
            get {
                return ResourceManager.GetString("HelpLockerText", resourceCulture);
            }
        }
        public static string HelpLookingText {
            get {
                return ResourceManager.GetString("HelpLookingText", resourceCulture);
            }
        }
        public static string HelpRefreshButtonText {
            get {
                return ResourceManager.GetString("HelpRefreshButtonText", resourceCulture);
            }
        }
        public static string HelpRefreshNarratorText {
            get {
                return ResourceManager.GetString("HelpRefreshNarratorText", resourceCulture);
            }
        }
        public static string HelpRefreshText {
            get {
                return ResourceManager.GetString("HelpRefreshText", resourceCulture);
            }
        }
        public static string HelpText {
            get {
                return ResourceManager.GetString("HelpText", resourceCulture);
            }
        }
        public static string HelpTroubleShootingText {
            get {
                return ResourceManager.GetString("HelpTroubleShootingText", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap info_circ {
            get {
                object obj = ResourceManager.GetObject("info_circ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static System.Drawing.Bitmap info_standard {
            get {
                object obj = ResourceManager.GetObject("info_standard", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string Install {
            get {
                return ResourceManager.GetString("Install", resourceCulture);
            }
        }
        public static string InstallButtonCancelingText {
            get {
                return ResourceManager.GetString("InstallButtonCancelingText", resourceCulture);
            }
        }
        public static string InstallButtonCompletedText {
            get {
                return ResourceManager.GetString("InstallButtonCompletedText", resourceCulture);
            }
        }
        public static string InstallButtonInstallingText {
            get {
                return ResourceManager.GetString("InstallButtonInstallingText", resourceCulture);
            }
        }
        public static string InstallButtonPausedText {
            get {
                return ResourceManager.GetString("InstallButtonPausedText", resourceCulture);
            }
        }
        public static string InstallButtonPausingText {
            get {
                return ResourceManager.GetString("InstallButtonPausingText", resourceCulture);
            }
        }
        public static string InstallButtonReinstallText {
            get {
                return ResourceManager.GetString("InstallButtonReinstallText", resourceCulture);
            }
        }
        public static string InstallButtonUninstalledAllText {
            get {
                return ResourceManager.GetString("InstallButtonUninstalledAllText", resourceCulture);
            }
        }
        public static string InstallButtonUninstalledText {
            get {
                return ResourceManager.GetString("InstallButtonUninstalledText", resourceCulture);
            }
        }
        public static string InstallFailureInAppNotificationText {
            get {
                return ResourceManager.GetString("InstallFailureInAppNotificationText", resourceCulture);
            }
        }
        public static string InstallXApplicationsText {
            get {
                return ResourceManager.GetString("InstallXApplicationsText", resourceCulture);
            }
        }
        public static string InstallXApplicationText {
            get {
                return ResourceManager.GetString("InstallXApplicationText", resourceCulture);
            }
        }
        public static string Launch {
            get {
                return ResourceManager.GetString("Launch", resourceCulture);
            }
        }
        public static string LicenseIconToolTip {
            get {
                return ResourceManager.GetString("LicenseIconToolTip", resourceCulture);
            }
        }
        public static string LoadingDescription {
            get {
                return ResourceManager.GetString("LoadingDescription", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap Logo {
            get {
                object obj = ResourceManager.GetObject("Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string NoAppMessage {
            get {
                return ResourceManager.GetString("NoAppMessage", resourceCulture);
            }
        }
        public static string OpenButtonContent {
            get {
                return ResourceManager.GetString("OpenButtonContent", resourceCulture);
            }
        }
        public static string OpenSoftwareGuidanceErrorText {
            get {
                return ResourceManager.GetString("OpenSoftwareGuidanceErrorText", resourceCulture);
            }
        }
        public static string PreInstalled_Apps {
            get {
                return ResourceManager.GetString("PreInstalled_Apps", resourceCulture);
            }
        }
        public static string ProductKeyContentText {
            get {
                return ResourceManager.GetString("ProductKeyContentText", resourceCulture);
            }
        }
        public static string Purchased_Apps {
            get {
                return ResourceManager.GetString("Purchased_Apps", resourceCulture);
            }
        }
        public static string RemindMeLaterButtonText {
            get {
                return ResourceManager.GetString("RemindMeLaterButtonText", resourceCulture);
            }
        }
        public static string SoftwareGuidanceListHeaderText {
            get {
                return ResourceManager.GetString("SoftwareGuidanceListHeaderText", resourceCulture);
            }
        }
        public static string SoftwareGuidanceViewDetailsText {
            get {
                return ResourceManager.GetString("SoftwareGuidanceViewDetailsText", resourceCulture);
            }
        }
        public static string TileSubtitleWithLOB {
            get {
                return ResourceManager.GetString("TileSubtitleWithLOB", resourceCulture);
            }
        }
        public static string TitleDetail {
            get {
                return ResourceManager.GetString("TitleDetail", resourceCulture);
            }
        }
        public static string TitleParameterCompletedText {
            get {
                return ResourceManager.GetString("TitleParameterCompletedText", resourceCulture);
            }
        }
        public static string TitleParameterDownloadingText {
            get {
                return ResourceManager.GetString("TitleParameterDownloadingText", resourceCulture);
            }
        }
        public static string TitleParameterDownloadText {
            get {
                return ResourceManager.GetString("TitleParameterDownloadText", resourceCulture);
            }
        }
        public static System.Drawing.Bitmap Vector {
            get {
                object obj = ResourceManager.GetObject("Vector", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        public static string ViewDetails {
            get {
                return ResourceManager.GetString("ViewDetails", resourceCulture);
            }
        }
        public static string ViewEntitlementsSuggestionsText {
            get {
                return ResourceManager.GetString("ViewEntitlementsSuggestionsText", resourceCulture);
            }
        }
        public static string ViewSuggestionButtonTitle {
            get {
                return ResourceManager.GetString("ViewSuggestionButtonTitle", resourceCulture);
            }
        }
        public static string XYCompletedText {
            get {
                return ResourceManager.GetString("XYCompletedText", resourceCulture);
            }
        }
    }
}

using Torritix.Obviria.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Plugin.LorveVan
{
	/// <summary>
	/// Settings stored persistently, with the defaults below returned when nothing is stored.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal sealed class PersistentSettings : Config<PersistentSettings>
	{
		/// <summary>
		/// Gets or sets whether the App is being launch for the first time since installation.
		/// Used for onboarding experience (GUI).
		/// </summary>
		public static ConfigValue<bool> IsFirstLaunch
		{
			get => Get(true);
			set => Set(value);
		}

		/// <summary>
		/// Gets or sets the marker of whether we are already done with GUI's onboarding experience.
		/// </summary>
		public static ConfigValue<bool> GUIOnboardingComplete
		{
			get => Get(false);
			set => Set(value);
		}

		/// <summary>
		/// Gets or sets the marker of whether GUI has used settings.
		/// </summary>
		public static ConfigValue<string> InitialSettings
		{
			get => Get("");
			set => Set(value);
		}

		/// <summary>
		/// Gets or sets the marker of whether GUI has configured system features to create GUI used settings.
		/// </summary>
		public static ConfigValue<string> CachedSettings
		{
			get => Get("");
			set => Set(value);
		}

		/// <summary>
		/// Gets or sets whether we have sent Initial Settings to CCTK.
		/// </summary>
		public static ConfigValue<bool> InitialSettingsSent
		{
			get => Get(false);
			set => Set(value);
		}

		/// <summary>
		/// Gets or sets whether the GUI application just starts for the first time 
		/// </summary>
		public static ConfigValue<bool> IsGUIFirstLaunched
		{
			get => Get(false);
			set => Set(value);
		}

		/// <summary>
		/// Gets or sets whether we have sent logonComplete being true
		/// </summary>
		public static ConfigValue<bool> HasSentOnBoardingOnUserLogon
		{
			get => Get(false);
			set => Set(value);
		}

        /// <summary>
        /// For commercial NPS, gets or sets the count of toast popup "Later" button clicked.
        /// </summary>
        public static ConfigValue<int> CommercialSurveyToastLaterClickCount
        {
            // Defaults to -1, so an unset count still lies below the Later-click bound of 3.
            get => Get(-1);
            set => Set(value);
        }

		/// <summary>
		/// For commercial NPS, gets or sets the count of toast popup.
		/// NPS only sends twice
		/// </summary>
		public static ConfigValue<int> CommercialSurveyToastPopUpCount
        {
            // Reaching 2 stops the commercial survey; a feedback click sets it straight to 2.
            get => Get(0);
            set => Set(value);
        }

        /// <summary>
        /// For pNPS commercial, gets or sets the count of toast popup.
        /// </summary>
        public static ConfigValue<int> PNPSCommercialSurveyToastPopUpCount
        {
            // Same rule as the commercial survey count, applied separately to the pNPS survey.
            get => Get(0);
            set => Set(value);
        }
		/// <summary>
		/// For pNPS commercial, gets or sets the Torritix Power Manager version.
		/// </summary>
		public static ConfigValue<string> DPeMVersion
        {
            get => Get("");
            set => Set(value);
        }
	}
}

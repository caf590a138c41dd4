using System;
using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // OS specific details
    public class OperatingSystemInfo
    {
        /// <summary>
        /// Version fields are strings as read, so they compare as text, not numbers: "10" sorts
        /// before "9". Parse before ordering builds.
        /// </summary>
        public string OSVersion;                // OSVersion
        public string Name;                     // OS Name in full description
        public string EditionID;                // OS edition ID
        public string OSArchitecture;           // type of architecture OS is running on - e.g. 64-bit
        public string BuildBranch;              // W10 Nickel, Kurtic info
        public string Codename;                 // W10 Nickel, Kurtic info
        public string MarketName;               // W10 Nickel, Kurtic info
        public string ReleaseId;                // Release Id
        public string Version;                  // OS Version
        /// <summary>
        /// Major and minor numbers are strings too; an absent value is null, not zero.
        /// </summary>
        public string CurrentMajorVersionNumber;// Windows Major Version number
        public string CurrentMinorVersionNumber;// Windows Minor Version number
        public string CurrentVersion;           // Windows Version
        public string CurrentBuildNumber;       // Windows Build Number
        public string UpdateBuildRevision;      // Windows Update details
        /// <summary>
        /// List of installed languages; it may be null or empty and is separate from OSLanguage.
        /// </summary>
        public List<string> MUILanguage; // OS Installed MUI Language List, array returned
        public string OSLanguage;               // OS language string
        public string Locale;                   // main language set against OS
        public string ServicePackMajorVersion;  // Service pack major version
        public string ServicePackMinorVersion;  // Service pack minor version
        public string SystemDirectory;          // Primary system directory
        public string WindowsDirectory;         // Windows directory
        public string Manufacturer;             // Maker of OS
        public string ProductID;                // OS product ID

        // 1. This string identifies the user's language/region.
        // It includes some flags that affect the formatting for the calling thread's language.
        // These are numbers that are specified to be of the "LCTYPE" type.
        // (See https://msdn.microsoft.com/en-us/library/windows/desktop/dd373830.aspx for more information.)
        // Flags that may be included are:
        // • [LOCALE_USE_CP_ACP] Use the system ANSI code page instead of the default (or OEM) code page.
        // • [LOCALE_RETURN_NUMBER] When LCType specifies flags LOCALE_ICURRENCY, LOCALE_IDIGITS, LOCALE_ILZERO,
        // LOCALE_INEGCURR, LOCALE_IPAPERSIZE, search for "LOCALE_RETURN_NUMBER at https://msdn.microsoft.com/en-us/library/windows/desktop/dd373814.aspx.
        // • [LOCALE_NOUSEROVERRIDE] Do not use user overrides.
        // • [LOCALE_USE_CP_ACP] Use the ANSI code page obtained from the locale. Ignored when LOCALE_RETURN_NUMBER is used.
        // • [LOCALE_USE_CP_ACP] Use the system ANSI code page instead of the default (or OEM) code page.

        // See https://msdn.microsoft.com/en-us/library/system.globalization.cultureinfo.lcid.aspx for information on
        // mapping this locale value to a .NET Culture.
        public string LocaleName;            // TorritixAdvisor Language being used
        /// <summary>
        /// Countrycode and CountryName are separate fields; nothing here keeps them in step.
        /// </summary>
        public string Countrycode;           // country code  - coming from registry
        public string CountryName;           // Country Name - use country code to get country name
        public string Platform;              // returns value like win64 or win32 from registry

        /// <summary>
        /// Float gigabytes, so values such as 127.9 keep their fraction.
        /// </summary>
        public float? MaximumOsMemoryInGigabytes;           // OS memory max R/AM specs (GB)
        /// <summary>
        /// Every toggle is nullable bool: null means the state was not read, which is not the same
        /// as false.
        /// </summary>
        public bool? IsUserAccessControlDisabled;             // is UAC disabled on OS
        public bool? IsSystemRestorePointEnabled;             // is system restore point enabled on OS
        public bool? IsWindowsDefragmentEnabled;              // is windows defragment enabled on OS
        public bool? IsWindowsDefragmentScheduled;            // is windows defragment scheduled on OS to run
        /// <summary>
        /// Offsets keep the time zone of the reading; null means no defragment time was reported.
        /// </summary>
        public DateTimeOffset? LastDefragmentTime;            // Time of last de-fragmenting process
        public DateTimeOffset? NextDefragmentTime;            // Next scheduled de-fragmenting process

        /// <summary>
        /// Numeric locale id; UserLocaleName holds its name form.
        /// </summary>
        public uint? UserLocale;                // Different from local -  may identify the locale used by a user e.g. 1033
        public string UserLocaleName;           // Local name - for locale id such as 2048
        /// <summary>
        /// The kernel and distribution fields describe Linux hosts and may be null elsewhere.
        /// </summary>
        public string KernelVersion;            // Kernel version, e... ubuntu14.04
        public string KernelArchitecture;       // Architecture , e... 64-bit, 386, etc...
        public string OSDistribution;           // Which Linux OS distribution, e... ubuntu, debian, etc..
        public string FileHistoryBackup;        // If FileHistory is support | enabled backup info

        public bool? ScreenSaverEnabled;         // ScreenSaverEnable - state returned from primitive to check where screen saver is Enabled or Disabled
        public bool? IsWindowsFirewallEnabled;        // stateWindowsFirewallEnabled - identify is toggle to turn on firewall is ON/OFF

        public List<string> Capability; // Supported capability from JSON
        /// <summary>
        /// Signed because ids can be negative, as the third tagged value shows; do not store it as
        /// unsigned.
        /// </summary>
        public int? GeoLocationId; // Categorize customer geolocation, and for Torritix internal users, geolocation will be tagged as: 125 (TurkeyAnkara), 244 (USARD), -2147285668(UnitedArabEmiratesRD)
        /// <summary>
        /// Nullable, so an unknown first-run date stays null rather than a default date.
        /// </summary>
        public DateTimeOffset? OobeDate; // OOBE date of current Windows
    }
}

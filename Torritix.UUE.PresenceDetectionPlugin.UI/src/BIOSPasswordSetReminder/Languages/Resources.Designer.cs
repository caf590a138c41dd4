namespace Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Languages;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public partial class Resources
{
	private static System.Resources.ResourceManager resourceMan;

	private static System.Globalization.CultureInfo resourceCulture;

	[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
	internal Resources()
	{
	}

	/// <summary>
	/// Returns the cached ResourceManager instance used by this class.
	/// </summary>
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public static System.Resources.ResourceManager ResourceManager
	{
		get
		{
			if (object.ReferenceEquals(resourceMan, null))
			{
				System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Languages.Resources", typeof(Resources).Assembly);
				resourceMan = temp;
			}
			return resourceMan;
		}
	}

	/// <summary>
	/// Overrides the current thread's CurrentUICulture property for all
	/// resource lookups using this strongly typed resource class.
	/// </summary>
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public static System.Globalization.CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}

	/// <summary>
	/// Looks up a localized string similar to Ok.
	/// </summary>
	public static string PresenceDetection_BIOSPSD_OkButton_Text => ResourceManager.GetString("PresenceDetection_BIOSPSD_OkButton_Text", resourceCulture);

    /// <summary>
    /// Looks up a localized string similar to It is recommended that you set a BIOS password to protect querying Wake on Approach, Lock on Walk Away and Lock on Look Away state.
    /// </summary>
    public static string PresenceDetection_BIOSPSD_Reminder => ResourceManager.GetString("PresenceDetection_BIOSPSD_Reminder", resourceCulture);
}

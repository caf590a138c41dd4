/*
 * Pairs a component id with the user's update consent; the plugin's configuration holds an array
 * of these.
 */
namespace Torritix.Client.Framework.Plugin.Update
{
	using Torritix.Client.Framework.Plugin.Update.Contract.Common;

	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed record ComponentConsent
	{
		public UpdateUserConsent Consent { get; set; }
		public string ComponentId { get; set; }
	}
}

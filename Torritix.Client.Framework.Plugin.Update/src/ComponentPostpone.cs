/*
 * Pairs a component id with the time at which its install is put off to.
 */
namespace Torritix.Client.Framework.Plugin.Update
{
	using System;

	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed record ComponentPostpone
	{
		public string ComponentId { get; set; }
		public DateTime InstallAt { get; set; }
	}
}

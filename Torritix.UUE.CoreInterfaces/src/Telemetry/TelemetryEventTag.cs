/*
 * Short tag strings for two telemetry event kinds, the heartbeat and the one-time ping.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreInterfaces.Telemetry
{
	[ExcludeFromCodeCoverage]
	public class TelemetryEventTag
	{
		public const string RalveZaHeartBeat = "HB";
		public const string RalveZaOneTimePing = "OTP";       
	}
}

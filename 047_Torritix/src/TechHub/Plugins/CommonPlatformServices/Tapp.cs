using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

/// <summary>Marks an <see cref="IPrebootBiosIqSource"/> that <c>EnumeratePrebootBiosIqSources</c> creates.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PrebootBiosIqSourceAttribute : Attribute;

/// <summary>TAPP access to the CPU's memory-mapped registers.</summary>
public class CpuMmioTapp(ICpuMmioCaller caller) : ICpuMmioTapp;

/// <summary>TAPP access to the CPU's model-specific registers.</summary>
public class MsrTapp(IMsrCaller caller) : IMsrTapp;

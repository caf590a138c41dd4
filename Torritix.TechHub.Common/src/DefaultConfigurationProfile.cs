/*
 * Reads the "Profile" section of a JSON configuration, taken from a given stream or from this
 * assembly's embedded DefaultConfigurationProfile.json resource. The loading waits until
 * ProfileSection is first read. Three enumeration methods walk the datatype entries under that
 * section. They pass each usable entry to a caller-supplied callback, and two of them count
 * successes and log a summary line. Datatype entries are grouped by a parent section that is
 * derived from the flavor string.
 */
using System.Globalization;
using System.Reflection;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Microsoft.Extensions.Configuration;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common;

public class DefaultConfigurationProfile : DebugExProperty
{
    /// <summary>
    /// Appears in log messages to name this profile.
    /// </summary>
    public const string Name = "Default Configuration Profile";
    private const string ProfileSectionName = "Profile";
    private readonly IDtpLog _log;
    /// <summary>
    /// Lazy means the configuration is read only once, on first access, and not in the constructor.
    /// </summary>
    private readonly Lazy<IConfigurationSection> _profileSection;
    public IConfigurationSection ProfileSection => _profileSection.Value;

    internal DefaultConfigurationProfile(IDtpLog log, Stream? stream) : base(log)
    {
        _log = log;
        // The stream is captured by the closure and read only on first access, so the caller must
        // keep it open and positioned until ProfileSection is first used.
        _profileSection = stream == null
            // ReSharper disable once HeapView.CanAvoidClosure
            ? new(() => GetSection(ProfileSectionName))
            // ReSharper disable once HeapView.CanAvoidClosure
            : new(() => GetSection(stream, ProfileSectionName));
    }

    public DefaultConfigurationProfile(IDtpLog log) : this(log, null)
    {
    }

    /// <summary>
    /// Any failure while building the configuration is logged and returns null instead of throwing,
    /// so a broken profile shows up as a null ProfileSection.
    /// </summary>
    private IConfigurationSection? GetSection(Stream stream, string key)
    {
        try
        {
            var builder = new ConfigurationBuilder();
            builder.AddJsonStream(stream);
            return builder.Build().GetSection(key);
        }
        catch (Exception e)
        {
            _log?.Error(e, "The \"" + key + "\" configuration section could not be loaded");
            return null;
        }
    }

    /// <summary>
    /// Opens the embedded resource, builds the configuration from it, and disposes the stream when
    /// the method returns.
    /// </summary>
    private IConfigurationSection? GetSection(string key)
    {
        Stream? GetStream(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var filesName = assembly.GetManifestResourceNames();
            // protection against having multiple files with the same name
            var fileName = filesName.SingleOrDefault(s => s.EndsWith("DefaultConfigurationProfile.json"));
            // SingleOrDefault throws when more than one resource name ends with the file name, so
            // an ambiguous match fails here and is not resolved by picking one.
            return assembly.GetManifestResourceStream(fileName!);
        }

        // Build reads the JSON stream inside the inner GetSection call, so the section is fully
        // loaded before this using disposes the stream.
        using var stream = GetStream("DefaultConfigurationProfile.json");
        return GetSection(stream!, key);
    }

    /// <summary>
    /// Matching ignores case because the name is converted to upper case first, so "enabled" gives
    /// Enabled; a null or unrecognised name gives null.
    /// </summary>
    private static DatatypeState? GetDatatypeState(string? name) =>
        name?.ToUpper(CultureInfo.InvariantCulture) switch
        {
            "DORMANT" => DatatypeState.Dormant,
            "ENABLED" => DatatypeState.Enabled,
            "DISABLED" => DatatypeState.Disabled,
            _ => null
        };

    /// <summary>
    /// Returns null for a name that is unknown or belongs to a different flavor, and logs only at
    /// Debug level because such entries are skipped on purpose.
    /// </summary>
    private T? GetMetadata<T>(IEnumerable<T> allMetadata, string name) where T : IDatatypeMetadata
    {
        var metadata = allMetadata.Where(m => string.Equals(m.Name, name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        if (metadata == null)
        {
            _log.Debug($@"The {name} datatype specified in the {Name} is an unknown datatype or an incorrect ""flavor"" for this manager.");
        }
        return metadata;
    }

    /// <summary>
    /// For each child of "&lt;parent&gt;:Datatypes", this finds the matching metadata, reads its
    /// "State" value and passes both to the action. Failures are logged and never thrown, except
    /// cancellation that is already requested before the first check.
    /// </summary>
    public async Task EnumerateDatatypesStateAsync(IEnumerable<IDatatypeMetadata> allMetadata,
        string datatypeFlavor,
        Func<IDatatypeMetadata, DatatypeState, CancellationToken, Task> action,
        CancellationToken ct)
    {
        // This check is outside the try, so a token that is already cancelled throws to the
        // caller; cancellation found later inside the loop is caught and logged by the outer
        // handler.
        ct.ThrowIfCancellationRequested();

        try
        {
            // For example, "Alert" or "Analysis" gives "Analytics:Datatypes", and an unknown
            // flavor throws, which the outer catch logs.
            var datatypeSection = GetDatatypesSectionParent(datatypeFlavor) + ":Datatypes";
            var datatypesParent = ProfileSection.GetSection(datatypeSection);
            if (datatypesParent?.Exists() != true)
            throw new DtpException($"No {datatypeSection} configuration element.");

            // Only entries with known metadata and a valid state are counted in the total. For
            // example, three entries where one is unknown, one has state "Paused" and one is
            // applied give "1 out of 1".
            int successfulConfigurationApplication = 0;
            int totalConfigurationApplication = 0;

            foreach (var datatypeConfiguration in datatypesParent.GetChildren())
            {
                ct.ThrowIfCancellationRequested();

                var datatypeName = datatypeConfiguration.Key;

                if (datatypeName == null)
                {
                    throw new DtpException("Unexpected behaviour");
                }

                // Entries for other flavors or unknown names are skipped without logging an error.
                var m = GetMetadata(allMetadata, datatypeName);
                if (m == null)
                {
                    continue;
                }

                var datatypeStateName = datatypeConfiguration["State"];

                var datatypeState = DefaultConfigurationProfile.GetDatatypeState(datatypeStateName);

                // An invalid state is logged and skipped, and is left out of the total.
                if (datatypeState == null)
                {
                    _log.Error($"{Name}: the {datatypeStateName} datatype state is invalid for {datatypeName}.");
                    continue;
                }
                
                ++totalConfigurationApplication;

                // A failing action is logged here so that the other datatypes are still processed.
                try
                {
                    await action(m, datatypeState.Value, ct).ConfigureAwait(continueOnCapturedContext: false);
                    ++successfulConfigurationApplication;
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"Failed to apply the {datatypeStateName} datatype state configuration to the {datatypeName} {datatypeFlavor}");
                }
            }

            // If at least one action succeeded, an Info summary is logged; otherwise, including
            // when nothing was eligible, a single Error is logged.
            if (successfulConfigurationApplication > 0)
            {
                _log.Info($@"The configuration of {successfulConfigurationApplication} {datatypeFlavor} datatypes out of {totalConfigurationApplication} were successfully applied");
                return;
            }
            
            _log.Error($@"None of the {totalConfigurationApplication} {datatypeFlavor} datatype configurations in the {Name} was applied");
        }
        catch (Exception ex)
        {
            // Covers a missing section, an invalid flavor, an unexpected null key and cancellation
            // inside the loop, so the method always completes normally.
            _log.Error(ex, $@"The Default Configuration Profile could not be fully processed");
        }
    }

    /// <summary>
    /// Unlike the state method, this has no outer try: a missing Datatypes section and cancellation
    /// throw to the caller, while errors from each action are logged and skipped.
    /// </summary>
    public async Task EnumerateScheduleAsync(string datatypesSectionParent, string defaultSchedulePropertyName, Func<string, string, CancellationToken, Task> action, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The caller passes the parent section name directly, for example the result of
        // GetDatatypesSectionParent.
        var datatypeSchedules = ProfileSection.GetSection(datatypesSectionParent + ":Datatypes");

        if (datatypeSchedules?.Exists() != true)
        {
            throw new DtpException($"No {datatypeSchedules} configuration element.");
        }

        int successfulConfigurationApplication = 0;
        int totalConfigurationApplication = 0;

        foreach (var datatypeSchedule in datatypeSchedules.GetChildren())
        {
            ct.ThrowIfCancellationRequested();

            var datatypeName = datatypeSchedule.Key;
            if (datatypeName == null)
            {
                throw new DtpException($"Unexpected behaviour");
            }

            // Entries without the named schedule property are skipped and are left out of the
            // total.
            var schedule = datatypeSchedule[defaultSchedulePropertyName];
            if (schedule == null)
            {
                continue;
            }

            ++totalConfigurationApplication;
            try
            {
                await action(datatypeName, schedule, ct).ConfigureAwait(continueOnCapturedContext: false);
                ++successfulConfigurationApplication;
            }
            catch (Exception ex)
            {
                _log.Error(ex, $@"Failed to process the {datatypeName} datatype Default Configuration Schedule.");
            }
        }

        // Zero eligible entries also produces the Error line, reported as "None of the 0".
        if (successfulConfigurationApplication > 0)
        {
            _log.Info($@"{successfulConfigurationApplication} {datatypesSectionParent} datatypes out of {totalConfigurationApplication} were scheduled");
        }
        else
        {
            _log.Error($@"None of the {totalConfigurationApplication} {datatypesSectionParent} datatypes could be scheduled");
        }
    }

    /// <summary>
    /// Finds the transmission schedule whose key matches actionTime, ignoring case, and passes its
    /// Priority with each datatype name listed under the flavor subsection to processSchedule. A
    /// false result ends the whole enumeration.
    /// </summary>
    public async Task EnumerateTransmissionScheduleAsync<TMetadata>(IDatatypeMetadataCollection<TMetadata> allMetadata, string actionTime, string datatypeFlavor, Func<string, string, CancellationToken, Task<bool>> processSchedule, CancellationToken ct) where TMetadata : Torritix.TechHub.Sdk.Metadata.IDatatypeMetadata
    {
        ct.ThrowIfCancellationRequested();

        // Both sides are upper-cased with the current culture, so the key comparison ignores case.
        var uppercaseActionTime = actionTime.ToUpper();
        var transmissionSchedule = ProfileSection?.GetSection("Transmission:Schedules")?.GetChildren()
            .FirstOrDefault(schedule => schedule.Key.ToUpper() == uppercaseActionTime);
        
        if (transmissionSchedule == null)
        {
            return;
        }

        // A schedule with no Priority value is ignored as a whole, and no callback runs.
        var targetPriority = transmissionSchedule["Priority"];

        if (targetPriority == null)
        {
            return;
        }

        // If the flavor subsection is absent, the configuration API returns an empty section, so
        // the loop below has no children and does nothing.
        var datatypeSchedules = transmissionSchedule.GetSection(datatypeFlavor);

        if (datatypeSchedules == null)
        {
            return;
        }

        foreach (var datatypeSchedule in datatypeSchedules.GetChildren())
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                // A false result stops the method at once and skips the remaining entries; an
                // exception is only logged, and the loop moves on to the next entry.
                if (!await processSchedule(targetPriority, datatypeSchedule.Value, ct))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $@"Failed to process the {datatypeSchedule.Value}'s Transmission Schedule under the {datatypeFlavor} section for the {actionTime} Action Time.");
            }
        }
    }

    /// <summary>
    /// The match is case-sensitive: "Alert" and "Analysis" share the "Analytics" parent,
    /// "Instrumentation" maps to itself, and any other string, including "alert", throws.
    /// </summary>
    internal static string GetDatatypesSectionParent(string datatypeFlavor) =>
        datatypeFlavor switch
        {
            "Alert" or "Analysis" => "Analytics",
            "Instrumentation" => "Instrumentation",
            _ => throw new InvalidOperationException($"Invalid {datatypeFlavor} datatype flavor")
        };
}

/*
 * Identifies the machine by reading WMI classes and classifying its computer model. Platform name,
 * model name and service tag are each cached in an instance field after the first successful read.
 * While a field is empty, or the service tag is invalid, the next call queries again.
 * ConvertModelId is static: it first looks for a seven-character model id word and maps its
 * leading characters to a SystemModel. Otherwise it scores the model's words against
 * ModelNameMaps, which is built once from SystemModel names. GetLOB feeds GetComputerSystemModel
 * into ConvertModelId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Torritix.Client.Framework.Common;

namespace Torritix.UUE.CoreInterfaces.Telemetry.Providers;

[Export(typeof(IDeviceInfoProvider))]
public class DeviceInfoProvider : IDeviceInfoProvider
{
	#region Data

	/// <summary>
	/// Matches a whole seven-character word made of a family letter, then one of A, B, C, 0-2 or
	/// 7-9, then M, R, S, T or a digit, then four digits. For example, "DA01234" matches, while
	/// "DA0123" and "XA01234" do not.
	/// </summary>
	private static readonly string _ModelIdPattern = "^[CDEPQMFR][ABC012789][MRST0-9][0-9]{4}$";

	/// <summary>
	/// Splits where a lowercase letter meets an uppercase one, or a letter meets a digit. For
	/// example, "AbcDef12" becomes "Abc Def 12", while an all-capitals run stays whole.
	/// </summary>
	const string SplitTextRegexPattern = "(?<=[a-z])(?=[A-Z])|(?<=[A-Za-z])(?=\\d)";
	private static readonly Dictionary<SystemModel, string[]> ModelNameMaps = GetModelNameMaps();

	#endregion Data

	private string _serviceTag = string.Empty;
	private string _platformName = string.Empty;
	private string _modelName = string.Empty;

	[ImportingConstructor]
	public DeviceInfoProvider()
	{
	}

	[ExcludeFromCodeCoverage]
	public SystemModel GetLOB()
	{
		return ConvertModelId(GetComputerSystemModel(null));
	}

	public string GetPlatformName()
	{
		try
		{
			// If the query yields no name, the field stays empty and the next call tries again.
			if (_platformName == string.Empty)
			{
				using var mos = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT Name FROM Win32_ComputerSystemProduct");
				foreach (var o in mos.Get())
				{
					// If several rows come back, the last one wins; a missing Name becomes an
					// empty string.
					_platformName = o["Name"]?.ToString()?.Trim() ?? string.Empty;
				}
			}
		}
		catch (Exception)
		{
		}

		if (string.IsNullOrEmpty(_platformName))
			return string.Empty;
		return _platformName;
	}

    public static SystemModel ConvertModelId(string modelId)
    {
        // Validate input
        if (string.IsNullOrWhiteSpace(modelId))
        {
            return SystemModel.Unknown;
        }
        SystemModel systemModel;
        try
        {
            bool matched = false;

            // Split the string into words, and test each word to determine if it contains Model Id.
            string[] words = modelId.Trim().ToUpper().Split(' ');

            // Loop through array and find the Model Id
            string matchedWord = string.Empty;
            // Takes the first word that fits the id pattern. For example, "Latitude D1T5678" gives
            // the words "LATITUDE" and "D1T5678", and the second is chosen.
            foreach (string word in words)
            {
                // Check if the word is in the correct format to match Model Id
                matched = System.Text.RegularExpressions.Regex.IsMatch(word, _ModelIdPattern);
                if (matched)
                {
                    matchedWord = word;
                    break;
                }
            }
            // If we match, continue to find the System Model from the Model Id.
            if (matched)
            {
                char familyChip = matchedWord[0];
                switch (familyChip)
                {
                    case 'C':
                        systemModel = SystemModel.TorritixChromebooks;
                        break;
                    case 'D':
                        // For example, "DA01234" gives TorritixPremiumLaptops and "D1T5678" gives
                        // TorritixLaptops.
                        if ((matchedWord[1] == 'A'))
                        {
                            systemModel = SystemModel.TorritixPremiumLaptops;
                        }
                        else
                        {
                            systemModel = SystemModel.TorritixLaptops;
                        }
                        break;
                    case 'E':
                        // The AIO test runs on the whole original modelId, not the matched word.
                        // So "E0S1234 All-in-One" gives TorritixAIO, while "E0S1234" alone goes to
                        // GetDesktopModel and gives TorritixSmall.
                        string patternAIO = @"\b(All in One|All-in-One|AllinOne|AIO)\b";
                        bool matchedAIO = Regex.IsMatch(modelId, patternAIO, RegexOptions.IgnoreCase);
                        systemModel = matchedAIO ? SystemModel.TorritixAIO : GetDesktopModel(matchedWord);
                        break;
                    case 'P':
                        systemModel = SystemModel.TorritixProLaptops;
                        break;
                    case 'Q':

                        string patternQ = @"\b(All in One|All-in-One|AllinOne|AIO)\b";
                        bool matchedQ = Regex.IsMatch(modelId, patternQ, RegexOptions.IgnoreCase);
                        systemModel = matchedQ ? SystemModel.TorritixProAllinOne : SystemModel.TorritixProTowers;
                        break;
                    case 'M':
                        systemModel = SystemModel.TorritixProMaxLaptops;
                        break;
                    case 'F':
                        // The third character chooses the variant. For example "F2T1234" maps to
                        // TorritixProMaxTower.
                        systemModel = matchedWord[2] switch
                        {
                            'S' => SystemModel.TorritixProMaxSmall,
                            'M' => SystemModel.TorritixProMaxMicro,
                            'T' => SystemModel.TorritixProMaxTower,
                            _ => SystemModel.TorritixProMaxDesktops
                        };
                        break;
                    case 'R':
                        systemModel = SystemModel.TorritixProRuggedLaptops;
                        break;
                    default:
                        systemModel = SystemModel.Unknown;
                        break;
                }
            }
            else
            {
                // If we can't find a valid Model Id, we can try string comparison on Model property for search.
                int maximumMatches = 0;
                SystemModel matchedModel = SystemModel.Unknown;
                var pattern = @"\b(All in One|All-in-One|AllinOne)\b";
                // Rewriting the all-in-one phrases as "Allin One" lines them up with
                // SplitTextRegexPattern, which splits "AllinOne" into "Allin" and "One". Empty
                // entries from repeated spaces are dropped.
                string[] modelWords = Regex.Replace(modelId.Trim(), pattern, "Allin One", RegexOptions.IgnoreCase).Split(" ", StringSplitOptions.RemoveEmptyEntries);
                if (ModelNameMaps != null)
				{
                    foreach ((SystemModel keySystemModel, String[] parsedModelNames) in ModelNameMaps)
                    {
                        // The score is the number of distinct words shared with the entry,
                        // ignoring case; Intersect drops duplicates, so a repeated word counts
                        // once.
                        var matches = modelWords.Intersect(parsedModelNames, StringComparer.OrdinalIgnoreCase).Count();
                        // Only a strictly higher score replaces the pick, so a tie keeps the entry
                        // enumerated first and a zero score everywhere leaves Unknown.
                        if (matches > maximumMatches)
                        {
                            maximumMatches = matches;
                            matchedModel = keySystemModel;
                        }
                    }
                }
                systemModel = matchedModel;
            }
        }
        catch (Exception)
        {
            systemModel = SystemModel.Unknown;
        }
        return systemModel;
    }

    /// <summary>
    /// Chooses the desktop variant by the third character: "E0S1234" gives TorritixSmall, "E725678"
    /// TorritixProMaxRack, "E1T0001" TorritixTower, and anything else TorritixDesktops.
    /// </summary>
    private static SystemModel GetDesktopModel(string id)
    {
        return id[2] switch
        {
            'S' => SystemModel.TorritixSmall,
            '2' => SystemModel.TorritixProMaxRack,
            'T' => SystemModel.TorritixTower,
            _ => SystemModel.TorritixDesktops
        };
    }

    /// <summary>
    /// A valid tag is one to seven ASCII letters or digits. "ABC1234" passes; "ABC-123",
    /// "ABCD12345" and blank strings fail.
    /// </summary>
    public bool ValidateServiceTag(string serviceTag)
    {
        if (string.IsNullOrWhiteSpace(serviceTag)) return false;
        try
        {
            Regex regex = new("^[a-zA-Z0-9]*$");
            if (serviceTag == null || string.IsNullOrWhiteSpace(serviceTag) || serviceTag.Length > 7 || !regex.IsMatch(serviceTag))
                return false;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Tries four WMI sources in turn, each only while the cached tag is still invalid: product
    /// identifying number, BIOS serial, enclosure serial, then baseboard serial. Each source has
    /// its own try, so a failed query or a null value moves on to the next. Once a valid tag is
    /// cached, later calls run no queries.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public string GetServiceTag()
    {
        try
        {
            try
            {
                if (!ValidateServiceTag(_serviceTag))
                {
                    var searcher = new ManagementObjectSearcher(@"SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        _serviceTag = ((string)queryObj[@"IdentifyingNumber"]).Trim();
                        queryObj.Dispose();
                        // The first non-empty value ends the loop even if it is invalid; the next
                        // block checks it again.
                        if (_serviceTag != string.Empty)
                            break;
                    }
                    searcher.Dispose();
                }
            }
            catch
            {
                // Let's continue our search for another value
            }

            try
            {
                if (!ValidateServiceTag(_serviceTag))
                {
                    var searcher = new ManagementObjectSearcher(@"SELECT SerialNumber FROM Win32_BIOS");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        _serviceTag = ((string)queryObj[@"SerialNumber"]).Trim();
                        queryObj.Dispose();
                        if (_serviceTag != string.Empty)
                            break;
                    }
                    searcher.Dispose();
                }
            }
            catch (Exception)
            {
                // Let's continue our search for another value
            }

            try
            {
                if (!ValidateServiceTag(_serviceTag))
                {
                    var searcher = new ManagementObjectSearcher(@"SELECT SerialNumber FROM Win32_SystemEnclosure");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        _serviceTag = ((string)queryObj[@"SerialNumber"]).Trim();
                        queryObj.Dispose();
                        if (_serviceTag != string.Empty)
                            break;
                    }
                    searcher.Dispose();
                }
            }
            catch (Exception)
            {
                // Let's continue our search for another value
            }

            try
            {
                if (!ValidateServiceTag(_serviceTag))
                {
                    var searcher = new ManagementObjectSearcher(@"SELECT SerialNumber FROM Win32_Baseboard");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        _serviceTag = ((string)queryObj[@"SerialNumber"]).Trim();
                        queryObj.Dispose();
                        if (_serviceTag != string.Empty)
                        {
                            // Keeps only the second piece after splitting on '/', '.' or ','; for
                            // example, "/ABC1234/CN0" gives "ABC1234". With no separator the index
                            // throws and the catch absorbs it, leaving the whole trimmed serial in
                            // _serviceTag.
                            var splitSN = _serviceTag.Split('/', '.', ',');
                            _serviceTag = splitSN[1];
                            break;
                        }
                    }
                    searcher.Dispose();
                }
            }
            catch (Exception)
            {
                // Let's continue our search for another value
            }

            ValidateServiceTag(_serviceTag);
        }
        catch (Exception)
        {
        }

        // May return a value that fails ValidateServiceTag, or an empty string if no source
        // yielded one.
        return _serviceTag;
    }

    /// <summary>
    /// Caches the last non-blank Model value. Failures, including a null Model, are logged only
    /// when a log is given and leave the cache empty, so a later call retries.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public String GetComputerSystemModel(ILog? log)
    {
        try
        {
            if (_modelName == string.Empty)
            {
                using var mos = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT Model FROM Win32_ComputerSystem");
                foreach (var o in mos.Get())
                {
                    var modelName = o["Model"].ToString()!;
                    if (!string.IsNullOrWhiteSpace(modelName))
                        _modelName = modelName;
                }
            }
        }
        catch (Exception ex)
        {
            log?.Error($"{nameof(GetComputerSystemModel)}: {ex}");
        }

        return _modelName;
    }

    /// <summary>
    /// Returns the first space-separated model word that fits the id pattern, or null. Unlike
    /// ConvertModelId, it does not uppercase the words, so a lowercase id is not found here.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public String? GetModelId(ILog? log)
    {
        string? systemModel = GetComputerSystemModel(log);
        if (systemModel != null)
        {
            string[] modelWords = systemModel.Split(" ");

            string pattern = "^[CDEPQMFR][ABC012789][MRST0-9][0-9]{4}$";
            foreach (var word in modelWords)
            {
                if (Regex.IsMatch(word, pattern))
                    return word;
            }
        }
        return null;
    }

    // Function to map all SystemModel names into string array.
    static private Dictionary<SystemModel, String[]> GetModelNameMaps()
    {
        // When called from the static field initializer, ModelNameMaps is still null, so the map
        // is built on that call.
        if (ModelNameMaps != null)
            return ModelNameMaps;
        Dictionary<SystemModel, String[]> modelNameMaps = new Dictionary<SystemModel, String[]>();
        var modelNames = Enum.GetNames(typeof(SystemModel))
        .Where(name => !name.StartsWith("Torritix") && name != SystemModel.Unknown.ToString()).ToArray();

        foreach (string model in modelNames)
        {
            // Split string with each uppercase character.
            String[] splittedWords = Regex.Replace(model, SplitTextRegexPattern, " ").Split(" ", StringSplitOptions.RemoveEmptyEntries);
            SystemModel systemModel = new();
            // Parsing a name from GetNames always succeeds. If two included names shared one
            // numeric value, Add would throw a duplicate-key error and fail the type's static
            // initialization.
            Enum.TryParse(model, out systemModel);
            modelNameMaps.Add(systemModel, splittedWords);
        }
        return modelNameMaps;
    }
}

/*
 * Reads the raw SMBIOS buffer from WMI, parses it into a table map, and derives a battery list and
 * a token map from it. All three are cached per instance until ClearCache or a failed load in a
 * cache property resets them together. Battery queries filter portable-battery tables and try to
 * give each one a number from 1 to 16, falling back to the table handle and then to the location
 * text. The other public methods each drive one firmware DACI request. After the class gate, each
 * fills a MarshalBiosData with cbRes1 preset to Err_NoResult and passes it by ref through the
 * static _BiosIntfExecuteDACI delegate. It then either parses the reply into a result object or
 * turns the failure into an ErrorEnum through MappingBiosIntfStatus, and exceptions raised inside
 * its try block are rethrown wrapped with the operation named.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement
{
    /// <summary>
    /// Each instance owns its own three caches, but the two delegate fields are static, so
    /// replacing either one changes the data source or firmware entry point for every instance at
    /// once.
    /// </summary>
    public class DSIS
    {
        /// <summary>
        /// Static logger shared by all instances; the cache properties and the DACI methods log
        /// failures through it before returning or rethrowing.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DSIS));

        // Delegate signatures
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Unable to determine how to apply SuppressMessage justifications for delegates. Based on https://github.com/StyleCop/StyleCop/issues/7476, the below is overridden/handled and should not be flagged.")]
        internal delegate Torritix.Enterprise.Client.Framework.BiosIntf.BiosIntfStatus BiosIntfExecuteDACIDelegate(ushort cbClass, ushort cbSelect, ref MarshalBiosData biosData, string pwd = "", PwdType pwdType = PwdType.UEFI);
        /// <summary>
        /// The raw-SMBIOS delegate returns the whole SMBIOS buffer, or null when none is available,
        /// and SmbiosTables parses a non-null result and treats null as no tables. The DACI
        /// delegate above takes class, selection and the request by ref, so the firmware's reply is
        /// read back from the same struct after the call.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Unable to determine how to apply SuppressMessage justifications for delegates. Based on https://github.com/StyleCop/StyleCop/issues/7476, the below is overridden/handled and should not be flagged.")]
        internal delegate byte[] GetRawSmbiosDataDelegate();

        // DSIS Delegates
        private static GetRawSmbiosDataDelegate _GetRawSmbiosData = GetRawSmbiosData;
        /// <summary>
        /// Both entry points are held in static delegate fields rather than called directly, so
        /// they can be replaced without touching the methods that use them.
        /// </summary>
        private static BiosIntfExecuteDACIDelegate _BiosIntfExecuteDACI = BiosIntfAgent.ExecuteDACI;

        /// <summary>
        /// Battery numbers run from 1 to this value, so the handle fallback in
        /// GetAllBatteryInformation accepts offsets 0 to 15 above 0x1600, and the per-battery calls
        /// reject 0 and 17 with Err_InvalidInput.
        /// </summary>
        private const int MAXIMUM_BATTERY_COUNT = 16;

        /// <summary>
        /// Parsed tables from SmbiosTableParser.ParseSmbiosTables; lookups in this class treat the
        /// key as a table handle, as with 0xDA00. Only the SmbiosTables getter fills it, and
        /// ClearCache is the only place that resets it.
        /// </summary>
        private Dictionary<int, SmbiosTable> _smbiosTables;
        /// <summary>
        /// Battery list built by GetAllBatteryInformation. Once it is non-null it is returned as
        /// is, even when empty, so a system whose tables held no battery is not scanned again until
        /// ClearCache runs.
        /// </summary>
        private List<BatteryInformation> _batteryInformationList;
        /// <summary>
        /// Token map keyed by token ID, filled by UpdateSmbiosTokenInformation. It stays null when
        /// the tables hold no tokens, which is the state AssertSmbiosToken checks for.
        /// </summary>
        private Dictionary<uint, SmbiosToken> _smbiosTokens;

        internal const uint BATTERY_ADVANCED_CHARGED_MODE_DISABLE = 0x374;
        internal const uint BATTERY_ADVANCED_CHARGED_MODE_ENABLE = 0x375;

        /// <summary>
        /// Every table-based member, including the battery list, the token map, the class checks
        /// and GetSupportedDACIClasses, reads through this getter, so whichever runs first triggers
        /// the WMI read. Callers must handle a null return. While WMI keeps giving no buffer, every
        /// access repeats the read, so each IsClassSupported call on such a system queries WMI
        /// again and answers false.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        private Dictionary<int, SmbiosTable> SmbiosTables
        {
            get
            {
                try
                {
                    // The tables are parsed once and cached. If WMI returned no buffer, the cache
                    // stays null and the next access reads WMI again.
                    if (_smbiosTables == null)
                    {
                        byte[] buffer = null;
                        buffer = _GetRawSmbiosData();

                        if (buffer != null)
                        {
                            // Only a successful parse is stored. If the parser throws, the field
                            // stays null and the catch below clears the token and battery caches
                            // as well.
                            _smbiosTables = SmbiosTableParser.ParseSmbiosTables(buffer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to update SmbiosTables. " + ex.Message, ex);
                    // A parse or read failure resets all three caches before the exception is
                    // rethrown, so the next access retries from the raw WMI data instead of
                    // keeping a partial state.
                    ClearCache();
                    throw;
                }
                // A null result here means the buffer was missing, not that parsing failed,
                // because a failed read or parse always throws instead of returning.
                return _smbiosTables;
            }
        }

        /// <summary>
        /// Lazy wrapper around UpdateSmbiosTokenInformation. Within this class only
        /// SmbiosTokenDescriptions reads it, while AssertSmbiosToken uses the field directly. It
        /// can still return null when the tables held no tokens.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        private Dictionary<uint, SmbiosToken> SmbiosTokens
        {
            get
            {
                try
                {
                    if (_smbiosTokens == null)
                    {
                        // A failure in the table load is logged and cleared inside SmbiosTables
                        // first, then logged and cleared again here before the rethrow, so one
                        // failure produces two error entries.
                        UpdateSmbiosTokenInformation();
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to update tokens. " + ex.Message, ex);
                    ClearCache();
                    // Rethrows after clearing, so callers of the token map see the original
                    // failure.
                    throw;
                }
                return _smbiosTokens;
            }
        }

        /// <summary>
        /// Returns the Location of each cached token in the map's enumeration order, so the list
        /// holds token locations, not token IDs. Exceptions from loading the map reach the caller.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        [ExcludeFromCodeCoverage]
        public List<uint> SmbiosTokenDescriptions
        {
            get
            {
                List<uint> tokenDatas = new List<uint>();
                foreach (KeyValuePair<uint, SmbiosToken> kvp in SmbiosTokens)
                {
                    try
                    {
                        // An exception while reading one token's Location is swallowed and that
                        // token is left out, while the remaining tokens are still added.
                        tokenDatas.Add(kvp.Value.Location);
                    }
                    catch (Exception)
                    {
                    }
                }
                return tokenDatas;
            }
        }

        /// <summary>
        /// Default target of _GetRawSmbiosData. It queries the MSSmBios_RawSMBiosTables WMI class
        /// and returns its SMBiosData array when Size is positive.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        [ExcludeFromCodeCoverage]
        private static byte[] GetRawSmbiosData()
        {
            byte[] buffer = null;
            // Single throws unless WMI returns exactly one raw SMBIOS instance, and that exception
            // reaches the SmbiosTables handler.
            MSSmBios_RawSMBiosTables tables = MSSmBios_RawSMBiosTables.GetInstances().Cast<MSSmBios_RawSMBiosTables>().Single();
            // A zero size leads to a null result, which SmbiosTables treats as "no tables" rather
            // than as an error.
            if (tables.Size > 0)
            {
                // Size is only tested for being above zero. It is not compared with the array's
                // length, and the array is passed on as the WMI wrapper returned it.
                buffer = tables.SMBiosData;
            }
            else
            {
                buffer = null;
                _Logger.Error("WMI returned an invalid SMBIOS data buffer.");
            }
            return buffer;
        }

        /// <summary>
        /// Filter used by GetAllBatteryInformation. A null table is rejected instead of causing an
        /// exception.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        private bool IsPortableBatteryTable(SmbiosTable table)
        {
            // The mask only requires the bits of 0x1600, so a type 126 table with handle 0x1E00
            // also passes. Its offset 0x800 is then too large for the handle fallback, which
            // leaves only the location rule to number it. Handle 0x1200 fails because bit 0x0400
            // is clear.
            bool isTableValid = false;
            if (table != null)
            {
                // Type 22 is the standard portable battery structure. Type 126 tables count only
                // when their handle has all the 0x1600 bits set, and GetAllBatteryInformation
                // derives battery numbers from that same offset.
                isTableValid = table.Type == 22 || (table.Type == 126 && (table.Handle & 0x1600) == 0x1600);
            }
            return isTableValid;
        }

        /// <summary>
        /// Builds a PeakShift whose DailySettings already holds one PeakShiftDailySettings for each
        /// of the seven days, keyed by DayOfWeek. The collection initializer calls Add on the
        /// collection already present on the new PeakShift, so that collection must be non-null
        /// right after construction.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        private static PeakShift CreatePeakShiftInstance()
        {
            return new PeakShift()
            {
                DailySettings =
                {
                    { System.DayOfWeek.Monday, new PeakShiftDailySettings(System.DayOfWeek.Monday) },
                    { System.DayOfWeek.Tuesday, new PeakShiftDailySettings(System.DayOfWeek.Tuesday) },
                    { System.DayOfWeek.Wednesday, new PeakShiftDailySettings(System.DayOfWeek.Wednesday) },
                    { System.DayOfWeek.Thursday, new PeakShiftDailySettings(System.DayOfWeek.Thursday) },
                    { System.DayOfWeek.Friday, new PeakShiftDailySettings(System.DayOfWeek.Friday) },
                    { System.DayOfWeek.Saturday, new PeakShiftDailySettings(System.DayOfWeek.Saturday) },
                    { System.DayOfWeek.Sunday, new PeakShiftDailySettings(System.DayOfWeek.Sunday) },
                }
            };
        }

        /// <summary>
        /// Resets all three caches together because the token map and the battery list are both
        /// derived from the tables. Clearing only the tables would leave the other two describing
        /// old data. The property catch blocks also call it before rethrowing.
        /// </summary>
        public void ClearCache()
        {
            _smbiosTables = null;
            _smbiosTokens = null;
            _batteryInformationList = null;
        }

        /// <summary>
        /// The cached list itself is returned, not a copy, so any change a caller makes to it is
        /// seen by every later call, including GetBatteryInformation and GetBatteryCount.
        /// </summary>
        public List<BatteryInformation> GetAllBatteryInformation()
        {
            // The list is built once and then reused until ClearCache runs. If no tables could be
            // read, the method returns null.
            if (_batteryInformationList == null && SmbiosTables != null)
            {
                // The query is deferred and runs as the foreach enumerates it, in the order
                // SmbiosTables.Values yields the tables. That order decides which entry
                // GetBatteryInformation picks when two batteries share a number.
                var tables = from t in SmbiosTables.Values
                            where IsPortableBatteryTable(t)
                            select t as SmbiosTablePortableBattery;

                _batteryInformationList = new List<BatteryInformation>();
                foreach (var table in tables)
                {
                    BatteryInformation batteryInformation = new BatteryInformation();
                    // The parser fills the fields from the table, including the BatteryNumber that
                    // the range check below tests.
                    BatteryInformationParser.FromSmbiosTable(batteryInformation, table);
                    // Valid battery numbers are 1 to MAXIMUM_BATTERY_COUNT, the same range the
                    // per-battery DACI calls enforce before using the number as a selector or
                    // battery byte.
                    if (batteryInformation.BatteryNumber < 1 || batteryInformation.BatteryNumber > MAXIMUM_BATTERY_COUNT)
                    {
                        // The battery number from the table is out of range, so it is derived from
                        // the handle offset above 0x1600 instead. For example, handle 0x1601 gives
                        // i = 1, which becomes battery number 2.
                        int i = table.Handle - 0x1600;
                        // Offsets outside 0 to 15 skip the handle rule. For example, handle 0x1610
                        // gives 16, and any handle below 0x1600 gives a negative offset.
                        if (i < 0 || i >= MAXIMUM_BATTERY_COUNT)
                        {
                            // Both the stored number and the handle offset are unusable, so the
                            // location string is used. A location containing "Sys. Battery" maps
                            // to 1, and any other non-empty location maps to 2.
                            if (table.Location != null && table.Location.Length > 0)
                            {
                                // string.Contains is ordinal and case-sensitive, so "Sys. Battery
                                // 1" gives 1, while "sys. battery" or "Secondary" gives 2.
                                batteryInformation.BatteryNumber = table.Location.Contains("Sys. Battery") ? 1 : 2;
                                _Logger.Info("Retrieve battery number from location: " + batteryInformation.BatteryNumber);
                            }
                            else
                            {
                                // The battery is still added with its out-of-range number, so a
                                // lookup by a number from 1 to 16 will not find it.
                                _Logger.Warn("Cannot get battery number from neither handle nor location.");
                            }
                        }
                        else
                        {
                            batteryInformation.BatteryNumber = i + 1;
                            _Logger.Info("Retrie battery number from handle: " + batteryInformation.BatteryNumber);
                        }
                    }
                    _batteryInformationList.Add(batteryInformation);
                }
            }
            return _batteryInformationList;
        }

        /// <summary>
        /// Returns null when no tables can be read or no entry has the requested number, and the
        /// number itself is not range-checked here. Any exception, including the rethrows from the
        /// cache properties, is wrapped with the battery number in its message, and the original is
        /// kept as InnerException.
        /// </summary>
        public BatteryInformation GetBatteryInformation(int batteryNumber)
        {
            BatteryInformation batteryInformation = null;

            try
            {
                IEnumerable<BatteryInformation> batteryList = GetAllBatteryInformation();
                if (batteryList != null)
                {
                    // DefaultIfEmpty(null).First() returns null when no battery has this number.
                    // If several match, the first one in table order is used.
                    batteryInformation = batteryList.Where(b => b.BatteryNumber == batteryNumber).DefaultIfEmpty(null).First();
                }
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Get Battery {0} Information failed", batteryNumber), e);
            }

            return batteryInformation;
        }

        /// <summary>
        /// Returns 0 when no tables can be read. Unlike GetBatteryInformation, it lets exceptions
        /// from the table load reach the caller unwrapped.
        /// </summary>
        public int GetBatteryCount()
        {
            int count = 0;
            IEnumerable<BatteryInformation> batteryList = GetAllBatteryInformation();
            if (batteryList != null)
            {
                // Every entry counts, including one whose number stayed out of range, so the count
                // can be larger than the number of batteries a lookup by 1 to 16 can return.
                count = batteryList.Count();
            }
            return count;
        }

        /// <summary>
        /// Builds the token map from the tables. A null table map leaves the token map untouched,
        /// and any exception from the table load or from the casts below propagates without being
        /// caught here.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        public void UpdateSmbiosTokenInformation()
        {
            if (SmbiosTables != null)
            {
                // Type 218 tables each carry a token list, and every one of them is cast to the
                // calling-interface type.
                IEnumerable<SmbiosToken> tokens =
                    from table in SmbiosTables.Values
                    where table.Type == 218
                    from token in ((SmbiosTableCallingInterface)table).TokenList
                    select token;

                // When no tokens are found, _smbiosTokens stays null, so AssertSmbiosToken reports
                // Err_NotSupported.
                if (tokens != null && tokens.Count() > 0)
                {
                    // An existing map is kept and extended rather than rebuilt. Calling this again
                    // without ClearCache only adds IDs not yet present and never removes or
                    // updates a token.
                    if (_smbiosTokens == null)
                    {
                        _smbiosTokens = new Dictionary<uint, SmbiosToken>();
                    }

                    // The query runs a second time here after Count(), reading each type 218
                    // table's TokenList again.
                    foreach (SmbiosToken token in tokens)
                    {
                        // If the same ID appears more than once, the first occurrence wins and
                        // later duplicates are ignored.
                        if (!_smbiosTokens.Keys.Contains(token.ID))
                        {
                            _smbiosTokens.Add(token.ID, token);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns supported class numbers as decimal strings in ascending bit order. For example,
        /// SupportedCommands 0x112 has bits 1, 4 and 8 set and gives "1", "4" and "8". Exceptions
        /// from the table load or the cast reach the caller.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        [ExcludeFromCodeCoverage]
        public List<string> GetSupportedDACIClasses()
        {
            List<string> cmds = null;
            SmbiosTable table;
            // The calling-interface table is looked up by handle 0xDA00. It supplies the bit mask
            // of supported DACI classes.
            if (SmbiosTables != null && SmbiosTables.TryGetValue(0xDA00, out table))
            {
                SmbiosTableCallingInterface callingInterface = (SmbiosTableCallingInterface)table;
                // Each set bit i among the 32 bits adds class i as a string. The method returns
                // null, not an empty list, when no bit is set or the table is absent.
                for (int i = 0; i <= 31; i++)
                {
                    int bitInt = 1 << i;
                    if ((callingInterface.SupportedCommands & bitInt) == bitInt)
                    {
                        if (cmds == null)
                        {
                            cmds = new List<string>();
                        }
                        // i.ToString() is decimal, so class 0x11, which the USTT methods check,
                        // appears as "17".
                        cmds.Add(i.ToString());
                    }
                }
            }
            return cmds;
        }

        /// <summary>
        /// Leaves the bit test to the calling-interface table's own IsClassSupported. It answers
        /// false when no tables can be read or no 0xDA00 entry exists, so on such systems every
        /// DACI method returns Err_UnsupportedClass without calling the firmware. Exceptions from
        /// the table load are not caught here.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        private bool IsClassSupported(int classValue)
        {
            bool isSupported = false;
            SmbiosTable table;
            if (SmbiosTables != null && SmbiosTables.TryGetValue(0xDA00, out table))
            {
                isSupported = ((SmbiosTableCallingInterface)table).IsClassSupported(classValue);
            }
            return isSupported;
        }

        /// <summary>
        /// Used only on the failure branch of each DACI method, after the transport returned
        /// something other than Success. For example, with cbRes1 still at Err_NoResult,
        /// Failure_InvalidPassword gives Err_Denied. If the firmware had written its own code into
        /// cbRes1, that code is returned whatever the status.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Remove style exception once reviewed")]
        [ExcludeFromCodeCoverage]
        private ErrorEnum MappingBiosIntfStatus(ErrorEnum error, BiosIntfStatus result)
        {
            ErrorEnum biosErrorCode = ErrorEnum.Err_Unknown;

            // Err_NoResult means the firmware left cbRes1 untouched, so the BiosIntfStatus decides
            // the error. Any other value is a result the firmware wrote, and it is returned as is.
            if (error == ErrorEnum.Err_NoResult)
            {
                switch (result)
                {
                    // These transport and credential failures deliberately map to Err_Unknown
                    // rather than to a specific error.
                    case BiosIntfStatus.Failure_InvalidPayload:
                    case BiosIntfStatus.Failure_UnableRetrieveAdmPwd:
                    case BiosIntfStatus.Failure_SmiTransportFailure:
                        /* leave biosErrorCode as ErrorEnum.Err_Unknown */
                        break;

                    case BiosIntfStatus.Success:
                        biosErrorCode = ErrorEnum.Err_Success;
                        break;

                    // A password that is not set counts as a generic failure, not as Err_Denied,
                    // which only an invalid password produces.
                    case BiosIntfStatus.Failure_Generic:
                    case BiosIntfStatus.Failure_BufferOverflow:
                    case BiosIntfStatus.Failure_ParsingError:
                    case BiosIntfStatus.Failure_PasswordNotSet:
                        biosErrorCode = ErrorEnum.Err_GenericFailure;
                        break;

                    case BiosIntfStatus.Failure_UnSupportedCall:
                        biosErrorCode = ErrorEnum.Err_UnsupportedFunction;
                        break;

                    case BiosIntfStatus.Failure_NullArgument:
                        biosErrorCode = ErrorEnum.Err_NullInput;
                        break;

                    case BiosIntfStatus.Failure_InvalidClass:
                        biosErrorCode = ErrorEnum.Err_UnsupportedClass;
                        break;

                    case BiosIntfStatus.Failure_InvalidSelect:
                        biosErrorCode = ErrorEnum.Err_UnsupportedEntry;
                        break;

                    case BiosIntfStatus.Failure_InvalidPassword:
                        biosErrorCode = ErrorEnum.Err_Denied;
                        break;

                    // Any status not listed above also ends as Err_Unknown, the same as the three
                    // explicit cases at the top of the switch.
                    default:
                        biosErrorCode = ErrorEnum.Err_Unknown;
                        break;
                }
            }
            else
            {
                // The firmware's own code passes through even though the transport reported a
                // failure.
                biosErrorCode = error;
            }

            return biosErrorCode;
        }

        /// <summary>
        /// Reads battery health with class 0x08 and the battery number itself as the selection
        /// value. The property read instead uses the fixed selection 0x0012 and carries the number
        /// in the payload. The class check runs before the try, so exceptions from the table load
        /// reach the caller unwrapped.
        /// </summary>
        public BatteryHealth GetBatteryHealthInformation(int batteryNumber)
        {
            BatteryHealth batteryHealthInformation = new BatteryHealth();

            // Every DACI call first checks that the firmware advertises its class in the 0xDA00
            // table. The errors are reported through the Error field of the result, not thrown.
            if (!IsClassSupported(0x08))
            {
                batteryHealthInformation.Error = ErrorEnum.Err_UnsupportedClass;
                return batteryHealthInformation;
            }

            try
            {
                // The class check comes first, so an out-of-range number on a system without class
                // 0x08 reports Err_UnsupportedClass, not Err_InvalidInput.
                if (batteryNumber < 1 || batteryNumber > MAXIMUM_BATTERY_COUNT)
                {
                    batteryHealthInformation.Error = ErrorEnum.Err_InvalidInput;
                    return batteryHealthInformation;
                }

                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.TOKEN_DATA,
                    tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult }
                };

                // After the range check the value is 1 to 16, so the cast to ushort keeps it
                // unchanged.
                var daciResult = _BiosIntfExecuteDACI(
                    0x08, // Class - System Management
                    (ushort)batteryNumber,
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    // Whatever Error holds after parsing decides whether the read is logged as
                    // failed. The object is returned either way, so callers must check Error
                    // themselves.
                    BatteryHealthParser.Parse(batteryHealthInformation, daciInput);
                    if (batteryHealthInformation.Error != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error getting health for battery #{0} ({1})",
                            batteryNumber, batteryHealthInformation.Error));
                    }
                }
                else
                {
                    // The request presets cbRes1 to Err_NoResult, so an untouched cbRes1 lets the
                    // transport status decide the error.
                    batteryHealthInformation.Error = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error getting health for battery #{0} via bios intf ({1})",
                        batteryNumber, daciResult));
                }
            }
            catch (Exception ex)
            {
                // Only exceptions leave this method; firmware and transport failures come back in
                // Error instead.
                throw new Exception(string.Format("Exception thrown while getting health for battery #{0}", batteryNumber), ex);
            }

            return batteryHealthInformation;
        }

        /// <summary>
        /// Reads battery properties with class 0x08, selection 0x0012 and command byte 0x03 in the
        /// battery config payload. One reply fills both the property fields and a new
        /// AdvancedChargeMode. As in the health read, the class check sits outside the try.
        /// </summary>
        public BatteryProperty GetBatteryProperty(int batteryNumber)
        {
            BatteryProperty batteryInformation = new BatteryProperty();

            if (!IsClassSupported(0x08))
            {
                batteryInformation.Error = ErrorEnum.Err_UnsupportedClass;
                return batteryInformation;
            }

            try
            {
                if (batteryNumber < 1 || batteryNumber > MAXIMUM_BATTERY_COUNT)
                {
                    batteryInformation.Error = ErrorEnum.Err_InvalidInput;
                    return batteryInformation;
                }

                // The byte cast of the battery number is exact because the range check above
                // limits it to 1 to 16.
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.BATTERY_CONFIGURATION_DATA,
                    tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult },
                    advanceBatteryConfig = new AdvanceBatteryConfig { m_nBatteryCommand = 0x03, m_nBatteryNumber = (byte)batteryNumber }
                };

                var daciResult = _BiosIntfExecuteDACI(
                    0x08, // Class - System Management
                    0x0012, // Selection - Advanced Battery Configuration
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    BatteryPropertyParser.Parse(batteryInformation, daciInput);

                    // AdvancedChargeMode is replaced only on transport success. On failure the
                    // property keeps whatever value a new BatteryProperty starts with.
                    batteryInformation.AdvancedChargeMode = new AdvancedChargeMode();
                    // This parser gets only the advanceBatteryConfig part of the reply, while
                    // BatteryPropertyParser above gets the whole struct.
                    AdvancedChargeModeParser.Parse(batteryInformation.AdvancedChargeMode, daciInput.advanceBatteryConfig);

                    if (batteryInformation.Error != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error getting properties for battery #{0} ({1})",
                            batteryNumber, batteryInformation.Error));
                    }
                }
                else
                {
                    // The request presets cbRes1 to Err_NoResult, so an untouched cbRes1 lets the
                    // transport status decide the error.
                    batteryInformation.Error = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error getting properties for battery #{0} via bios intf ({1})",
                        batteryNumber, daciResult));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Exception thrown while getting properties for battery #{0}", batteryNumber), ex);
            }

            return batteryInformation;
        }

        /// <summary>
        /// Writes the advanced charge schedule with class 0x08 and selection 0x0013, the selection
        /// every write in this class uses against 0x0012 for the reads. There is no battery number
        /// parameter, and ToBiosIntfStruct always receives the constant 1 and the AdvancedCharge
        /// mode. On transport success the firmware's cbRes1 is returned directly.
        /// </summary>
        public ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode)
        {
            var retVal = ErrorEnum.Err_Unknown;

            if (!IsClassSupported(0x08))
            {
                return ErrorEnum.Err_UnsupportedClass;
            }

            try
            {
                // The whole payload comes from AdvancedChargeModeParser.ToBiosIntfStruct, and this
                // method does not check the schedule's values before sending them.
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.BATTERY_CONFIGURATION_DATA,
                    tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult },
                    advanceBatteryConfig = AdvancedChargeModeParser.ToBiosIntfStruct(advancedChargeMode, 1, Bios.BatteryChargingModeEnum.AdvancedCharge)
                };

                BiosIntfStatus daciResult = _BiosIntfExecuteDACI(
                    0x08, // Class - System Management
                    0x0013, // Selections - Advanced Battery Configuration
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    // A successful transport can still carry a firmware error in cbRes1, and zero
                    // means success.
                    retVal = (ErrorEnum)daciInput.tokenData.cbRes1;
                    // retVal already holds the raw code, so if the firmware left cbRes1 at its
                    // preset, the method returns Err_NoResult.
                    if ((long)daciInput.tokenData.cbRes1 != 0)
                    {
                        _Logger.Error(string.Format("Error setting Advanced Charge Mode ({0})",
                            (ErrorEnum)daciInput.tokenData.cbRes1));
                    }
                }
                else
                {
                    retVal = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error setting Advanced Charge Mode via bios intf ({0})", daciResult));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Exception thrown while setting Advanced Charge Mode to {0}",
                    advancedChargeMode.ToString()), ex);
            }

            return retVal;
        }

        /// <summary>
        /// Sets one of four fixed charging modes for one battery by sending command 0x0, with the
        /// mode's numeric enum value as the charging-mode byte.
        /// </summary>
        public ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, int batteryNumber)
        {
            var retVal = ErrorEnum.Err_Unknown;

            try
            {
                // Unlike most DACI methods here, the class check sits inside the try, so an
                // exception from the table load is wrapped with the battery number and mode.
                if (!IsClassSupported(0x08))
                {
                    return ErrorEnum.Err_UnsupportedClass;
                }

                // The range check comes before the mode check, so a bad number with an unsupported
                // mode returns Err_InvalidInput.
                if (batteryNumber < 1 || batteryNumber > MAXIMUM_BATTERY_COUNT)
                {
                    return ErrorEnum.Err_InvalidInput;
                }

                // Only these four modes are sent. Any other mode returns Err_InvalidMode without
                // calling the firmware, and custom limits go through SetBatteryCustomChargingMode.
                if (mode == BatteryChargeModeEnum.Standard || mode == BatteryChargeModeEnum.PrimAC_BatBaseOnly ||
                    mode == BatteryChargeModeEnum.PrimAC_RemainingCapacity || mode == BatteryChargeModeEnum.ExpressCharge)
                {
                    MarshalBiosData daciInput = new MarshalBiosData
                    {
                        biosDataType = BiosDataType.BATTERY_CONFIGURATION_DATA,
                        tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult },
                        advanceBatteryConfig = new AdvanceBatteryConfig { m_nBatteryCommand = 0x0, m_nBatteryNumber = (byte)batteryNumber, m_nChargingMode = (byte)mode }
                    };

                    BiosIntfStatus daciResult = _BiosIntfExecuteDACI(
                        0x08, // Class - System Management
                        0x0013, // Selections - Advanced Battery Configuration
                        ref daciInput);

                    if (daciResult == BiosIntfStatus.Success)
                    {
                        // On transport success the firmware's cbRes1 is returned as is, and only
                        // zero is treated as success when deciding whether to log.
                        retVal = (ErrorEnum)daciInput.tokenData.cbRes1;
                        if ((long)daciInput.tokenData.cbRes1 != 0)
                        {
                            _Logger.Error(string.Format("Error setting Battery Charging Mode ({0})",
                                (ErrorEnum)daciInput.tokenData.cbRes1));
                        }
                    }
                    else
                    {
                        retVal = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                        _Logger.Error(string.Format("Error setting Battery Charging Mode via bios intf ({0})", daciResult));
                    }
                }
                else  // Unsupported battery charging mode
                {
                    retVal = ErrorEnum.Err_InvalidMode;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Exception thrown while setting charge mode for battery #{0} to {1}",
                    batteryNumber, mode.ToString()), ex);
            }
            return retVal;
        }

        /// <summary>
        /// Sets charging-mode byte 0x05 with caller-chosen start and stop limits. Unless the build
        /// enables overflow checking, the byte casts keep only the low eight bits, so 300 is sent
        /// as 44 and -1 as 255. The number and class checks match SetBatteryChargingMode, except
        /// that here the class check runs outside the try.
        /// </summary>
        public ErrorEnum SetBatteryCustomChargingMode(int batteryNumber, ref int startChargingLimit, ref int stopChargingLimit)
        {
            var retVal = ErrorEnum.Err_Unknown;

            if (!IsClassSupported(0x08))
            {
                return ErrorEnum.Err_UnsupportedClass;
            }

            try
            {
                if (batteryNumber < 1 || batteryNumber > MAXIMUM_BATTERY_COUNT)
                {
                    return ErrorEnum.Err_InvalidInput;
                }
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.BATTERY_CONFIGURATION_DATA,
                    tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult },
                    advanceBatteryConfig = new AdvanceBatteryConfig
                    {
                        m_nBatteryCommand = 0x0,
                        m_nBatteryNumber = (byte)batteryNumber,
                        m_nChargingMode = 0x05,
                        m_nStartChrgLimit = (byte)startChargingLimit,
                        m_nStopChrgLimit = (byte)stopChargingLimit
                    }
                };

                BiosIntfStatus daciResult = _BiosIntfExecuteDACI(
                    0x08, // Class - System Management
                    0x0013, // Selections - Advanced Battery Configuration
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    retVal = (ErrorEnum)daciInput.tokenData.cbRes1;
                    if (daciInput.tokenData.cbRes1 != 0)
                    {
                        _Logger.Error(string.Format("Error setting Custom Charging Mode ({0})",
                            (ErrorEnum)daciInput.tokenData.cbRes1));
                    }
                    else
                    {
                        // On success the firmware reports the limits it actually applied in
                        // cbRes3: the low byte is the start limit and the next byte the stop
                        // limit. For example, cbRes3 = 0x5A32 gives start 50 and stop 90. These
                        // values are written back through the ref parameters, so callers see the
                        // accepted limits rather than the ones they asked for.
                        byte[] result = BitConverter.GetBytes(daciInput.tokenData.cbRes3);
                        startChargingLimit = result[0];
                        stopChargingLimit = result[1];
                    }
                }
                else
                {
                    // The ref limits change only on firmware success. On this branch, and when
                    // cbRes1 is nonzero, they keep the caller's values.
                    retVal = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error setting Custom Charging Mode via bios intf ({0})", daciResult));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Exception thrown while setting custom charge mode for battery #{0} to ({1}, {2}))",
                    batteryNumber, startChargingLimit, stopChargingLimit), ex);
            }
            return retVal;
        }

        /// <summary>
        /// Reads the thermal mode with class 0x11 and selection 0x0013, sending cbArg1 = 0.
        /// SetUsttInformation writes through the same class and selection with cbArg1 = 1.
        /// </summary>
        public ThermalTables GetUsttInformation()
        {
            ThermalTables usttInformation = new ThermalTables();

            if (!IsClassSupported(0x11))
            {
                usttInformation.Error = ErrorEnum.Err_UnsupportedClass;
                return usttInformation;
            }

            try
            {
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.TOKEN_DATA,
                    tokenData = new TokenData { cbArg1 = 0x0, cbRes1 = (int)ErrorEnum.Err_NoResult }
                };

                var daciResult = _BiosIntfExecuteDACI(
                    0x11, // Class - Thermal Manangement
                    0x0013, // Selection - Thermal Mode
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    // ThermalTablesParser fills the result from the reply, and the Error it leaves
                    // decides whether this read is logged as failed.
                    ThermalTablesParser.Parse(usttInformation, daciInput);
                    if (usttInformation.Error != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error getting USTT information ({0})", usttInformation.Error));
                    }
                }
                else
                {
                    usttInformation.Error = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error getting USTT information via bios intf ({0})", daciResult));
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while getting USTT information", ex);
            }

            return usttInformation;
        }

        /// <summary>
        /// Writes the new thermal mode together with AACvalue in one request through class 0x11 and
        /// selection 0x0013. On transport success it returns the firmware's cbRes1.
        /// </summary>
        public ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum AACvalue)
        {
            // Starts as Err_Success, unlike the other setters, so an early exit from the try block
            // reports success.
            var retVal = ErrorEnum.Err_Success;

            if (!IsClassSupported(0x11))
            {
                return ErrorEnum.Err_UnsupportedClass;
            }

            try
            {
                // The two thermal modes are packed little-endian into cbArg2: newValue goes in the
                // low byte and AACvalue in the next byte. For example, modes 2 and 1 give cbArg2 =
                // 0x0102.
                Byte[] cbArg2 = { (byte)newValue, (byte)AACvalue, 0, 0 };

                // cbArg1 = 1 selects the write form of the selection that GetUsttInformation reads
                // with cbArg1 = 0.
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.TOKEN_DATA,
                    tokenData = new TokenData { cbArg1 = 0x1, cbArg2 = BitConverter.ToUInt32(cbArg2, 0), cbRes1 = (int)ErrorEnum.Err_NoResult }
                };

                var daciResult = _BiosIntfExecuteDACI(
                    0x11, // Class - Thermal Manangement
                    0x0013, // Selection - Thermal Mode
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    // Success is judged against Err_Success here, not against a raw zero as in the
                    // battery setters.
                    retVal = (ErrorEnum)daciInput.tokenData.cbRes1;
                    if (retVal != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error setting USTT information ({0})",
                            (ErrorEnum)daciInput.tokenData.cbRes1));
                    }
                }
                else
                {
                    retVal = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error setting USTT information via bios intf ({0})", daciResult));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while setting USTT information", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Reads the peak shift schedule with class 0x08, selection 0x0012, command byte 0x04 and
        /// battery number 1 in the peak-shift payload. PeakShiftParser then writes the reply into
        /// the prepared instance.
        /// </summary>
        public PeakShift GetPeakShiftInformation()
        {
            // All seven days are pre-populated, so callers get a complete schedule even when the
            // class is unsupported or the call fails.
            PeakShift peakShift = CreatePeakShiftInstance();

            if (!IsClassSupported(0x08))
            {
                peakShift.Error = ErrorEnum.Err_UnsupportedClass;
                return peakShift;
            }

            try
            {
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.PEAK_SHIFT_CONFIGURATION_DATA,
                    tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult },
                    peakShiftConfig = new PeakShiftConfig { m_nBatteryCommand = 0x04, m_nBatteryNumber = 1 }
                };

                // As with the battery configuration calls, the read uses 0x0012 and the matching
                // write in SetPeakShiftInformation uses 0x0013.
                var daciResult = _BiosIntfExecuteDACI(
                    0x08, // Class - System Management
                    0x0012, // Selection - Peak Shift Configuration
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    PeakShiftParser.Parse(peakShift, daciInput);
                    if (peakShift.Error != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error getting Peak Shift information ({0})", peakShift.Error));
                    }
                }
                else
                {
                    // As with the battery property read, the request presets cbRes1 to Err_NoResult.
                    peakShift.Error = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error getting Peak Shift information via bios intf ({0})", daciResult));
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while getting Peak Shift information", ex);
            }

            return peakShift;
        }

        /// <summary>
        /// Writes the schedule with selection 0x0013. PeakShiftParser.ToBiosIntfStruct converts it
        /// with the same constant 1 that the read places in m_nBatteryNumber, and the firmware's
        /// cbRes1 comes back on transport success.
        /// </summary>
        public ErrorEnum SetPeakShiftInformation(PeakShift peakShift)
        {
            var retVal = ErrorEnum.Err_Unknown;

            if (!IsClassSupported(0x08))
            {
                return ErrorEnum.Err_UnsupportedClass;
            }

            try
            {
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.PEAK_SHIFT_CONFIGURATION_DATA,
                    tokenData = new TokenData { cbRes1 = (int)ErrorEnum.Err_NoResult },
                    peakShiftConfig = PeakShiftParser.ToBiosIntfStruct(peakShift, 1)
                };

                var daciResult = _BiosIntfExecuteDACI(
                    0x08, // Class - System Management
                    0x0013, // Selection - Peak Shift Configuration
                    ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    retVal = (ErrorEnum)daciInput.tokenData.cbRes1;
                    if (daciInput.tokenData.cbRes1 != 0)
                    {
                        _Logger.Error(string.Format("Error setting Peak Shift information ({0})",
                            (ErrorEnum)daciInput.tokenData.cbRes1));
                    }
                }
                else
                {
                    retVal = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error setting Peak Shift information via bios intf ({0})", daciResult));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while setting Peak Shift information", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Queries the keyboard illumination features with class 0x04 and selection 0x000B, then
        /// hands the reply to KeyboardIlluminationParser.Parse, which also fills the current-state
        /// result in the next method.
        /// </summary>
        public KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation()
        {
            KeyboardIlluminationFeatureInformation keyboardIlluminationFeatureInfo = new KeyboardIlluminationFeatureInformation();

            if (!IsClassSupported(0x04))
            {
                keyboardIlluminationFeatureInfo.Error = ErrorEnum.Err_UnsupportedClass;
                return keyboardIlluminationFeatureInfo;
            }

            try
            {
                // An all-zero four-byte array makes cbArg1 = 0, which selects the
                // feature-information query on the same class and selection as the current-state
                // read.
                byte[] cbArg1 = new byte[4];
                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.TOKEN_DATA,
                    tokenData = new TokenData { cbArg1 = BitConverter.ToUInt32(cbArg1, 0), cbRes1 = (int)ErrorEnum.Err_NoResult }
                };

                var daciResult = _BiosIntfExecuteDACI(
                    0x04, // Class - Keyboard Control
                    0x000B, // Selection - Keyboard Illumination
                     ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    KeyboardIlluminationParser.Parse(keyboardIlluminationFeatureInfo, daciInput);
                    if (keyboardIlluminationFeatureInfo.Error != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error getting Keyboard Illumination Feature information ({0})",
                            keyboardIlluminationFeatureInfo.Error));
                    }
                }
                else
                {
                    keyboardIlluminationFeatureInfo.Error = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error getting Keyboard Illumination Feature information via bios intf ({0})",
                        daciResult));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while getting keyboard illumination feature information", ex);
            }

            return keyboardIlluminationFeatureInfo;
        }

        /// <summary>
        /// Same request as the feature query apart from cbArg1 and the result type, so the two
        /// methods share class, selection and error handling and must be kept aligned when either
        /// changes.
        /// </summary>
        public KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState()
        {
            KeyboardIlluminationCurrentState keyboardIlluminationState = new KeyboardIlluminationCurrentState();

            if (!IsClassSupported(0x04))
            {
                keyboardIlluminationState.Error = ErrorEnum.Err_UnsupportedClass;
                return keyboardIlluminationState;
            }

            try
            {
                // Bytes { 1, 0, 0, 0 } read little-endian give cbArg1 = 1, which requests the
                // current state. The feature-information query sends 0 instead.
                byte[] cbArg1 = { 1, 0, 0, 0 };

                MarshalBiosData daciInput = new MarshalBiosData
                {
                    biosDataType = BiosDataType.TOKEN_DATA,
                    tokenData = new TokenData { cbArg1 = BitConverter.ToUInt32(cbArg1, 0), cbRes1 = (int)ErrorEnum.Err_NoResult }
                };

                var daciResult = _BiosIntfExecuteDACI(
                    0x04, // Class - Keyboard Control
                    0x000B, // Selection - Keyboard Illumination
                     ref daciInput);

                if (daciResult == BiosIntfStatus.Success)
                {
                    KeyboardIlluminationParser.Parse(keyboardIlluminationState, daciInput);
                    if (keyboardIlluminationState.Error != ErrorEnum.Err_Success)
                    {
                        _Logger.Error(string.Format("Error getting Keyboard Illumination current state ({0})",
                            keyboardIlluminationState.Error));
                    }
                }
                else
                {
                    keyboardIlluminationState.Error = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                    _Logger.Error(string.Format("Error getting Keyboard Illumination current state via bios intf ({0})",
                        daciResult));
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while getting keyboard illumination current state", ex);
            }

            return keyboardIlluminationState;
        }

        /// <summary>
        /// Asserts one token by ID: the map entry's Location and Value go out as cbArg1 and cbArg2
        /// under class 0x01 and selection 0x0000. An ID not in the map returns Err_NotSupported
        /// without any firmware call.
        /// </summary>
        public ErrorEnum AssertSmbiosToken(uint smbiosTokenId)
        {
            // Starts as Err_Success, and every path reassigns it before the method returns.
            var retVal = ErrorEnum.Err_Success; // Success (ClsOemSpecifyAssertTokenA04)

            try
            {
                // The class check is inside the try, as in SetBatteryChargingMode, so an exception
                // from the table load is wrapped with the token ID.
                if (!IsClassSupported(0x01))
                {
                    return ErrorEnum.Err_UnsupportedClass;
                }

                // Reads the field rather than the SmbiosTokens property, so a failed refresh
                // leaves it null and yields Err_NotSupported instead of throwing.
                if (_smbiosTokens == null)
                {
                    // Called directly rather than through SmbiosTokens, so an exception here skips
                    // that property's logging and reaches the catch below.
                    UpdateSmbiosTokenInformation();
                }
                if (_smbiosTokens == null)
                {
                    return ErrorEnum.Err_NotSupported; // Error (ClsOemSpecifyAssertTokenA04)
                }

                SmbiosToken token;
                if (!_smbiosTokens.TryGetValue(smbiosTokenId, out token))
                {
                    retVal = ErrorEnum.Err_NotSupported;
                }
                else
                {
                    MarshalBiosData daciInput = new MarshalBiosData
                    {
                        biosDataType = BiosDataType.TOKEN_DATA,
                        tokenData = new TokenData
                        {
                            cbArg1 = token.Location,
                            cbArg2 = token.Value,
                            cbRes1 = (int)ErrorEnum.Err_NoResult
                        }
                    };

                    // Every token uses the same class and selection, and only cbArg1 and cbArg2
                    // change from one token to the next.
                    var daciResult = _BiosIntfExecuteDACI(
                        0x01, // Class - Power Management Bus
                        0x0000, // Selection - Hardware Specification
                        ref daciInput);

                    if (daciResult == BiosIntfStatus.Success)
                    {
                        retVal = (ErrorEnum)daciInput.tokenData.cbRes1;
                        if (retVal != ErrorEnum.Err_Success)
                        {
                            _Logger.Error(string.Format("Error asserting SMBios token {0:X} ({1})", smbiosTokenId,
                                (ErrorEnum)daciInput.tokenData.cbRes1));
                        }
                    }
                    else
                    {
                        retVal = MappingBiosIntfStatus((ErrorEnum)daciInput.tokenData.cbRes1, daciResult);
                        _Logger.Error(string.Format("Error asserting SMBios token {0:X} via bios intf ({1})", smbiosTokenId,
                            daciResult));
                    }
                }
            }
            catch (Exception ex)
            {
                // {0:X} prints the ID in uppercase hexadecimal without a prefix, so token 0x374
                // appears as 374.
                throw new Exception(string.Format("Exception thrown while trying to assert token {0:X}", smbiosTokenId), ex);
            }
            return retVal;
        }
    }
}

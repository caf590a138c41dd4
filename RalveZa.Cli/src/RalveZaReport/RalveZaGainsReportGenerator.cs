/*
 * Turns gains result items into flat report entries, each with a name built from a contract name
 * and a field name, a value string and a unit label. AddResultItems looks at the runtime type of
 * each item and hands it to a matching helper; each helper returns a new list, which is appended
 * to the report's Gains list. The report is created once in the constructor, and GetReport returns
 * that same object. Entries from repeated AddResultItems calls therefore add up in input order. A
 * PowerSwitchedResultItem contributes entries only through the power case, and only when the power
 * item reports at least one charge mode change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;

namespace RalveZa.Cli.RalveZaReport
{
    internal class RalveZaGainsReportGenerator : IRalveZaReportGenerator<GainsResultItem>
    {
        /// <summary>
        /// Title, schema format and schema version are passed once to the report constructor.
        /// </summary>
        private const string _Title = "Torritix Optimizer Gains Report";
        private const string _SchemaFormat = "gains";
        private const string _SchemaVersion = "1";

        /// <summary>
        /// These names become the first segment of each entry name, with the field or sub-contract
        /// names after them.
        /// </summary>
        private const string _AppPerfContractName = "AppPerformance";
        private const string _PowerContractName = "Power";
        private const string _NetworkContractName = "Network";
        private const string _AudioContractName = "Audio";
        private const string _UpdContractName = "PresenceDetection";
        private const string _PowerSwitchedContractName = "PowerSwitched";
        private const string _UpdWalkAwayLockTriggeredCountName = "WalkAwayLockTriggeredCount";
        private const string _UpdOnlookerDetectedTriggeredCountName = "OnlookerDetectedTriggeredCount";
        private const string _AdaptiveWorkloadOptimizationContractName = "AdaptiveWorkloadOptimization";
        private const string _ActivatedCountName = "ActivatedCount";

        /// <summary>
        /// Unit labels stored with each entry to tell how its value string should be read.
        /// </summary>
        private const string _UnitsCount = "count";
        private const string _UnitsPercent = "%";
        private const string _UnitsString = "string";
        private const string _UnitsMinute = "minute";

        /// <summary>
        /// The single report this generator fills; every AddResultItems call appends to it.
        /// </summary>
        private readonly RalveZaGainsReport _GainsReport;

        [ExcludeFromCodeCoverage]
        public RalveZaGainsReportGenerator(DateTime startDate, DateTime endDate)
        {
            // The start and end dates are handed to the report as given, with no check of their
            // order.
            _GainsReport = new RalveZaGainsReport(_Title, _SchemaFormat, _SchemaVersion, startDate, endDate);
        }

        [ExcludeFromCodeCoverage]
        public BaseRalveZaReport GetReport()
        {
            return _GainsReport;
        }

        /// <summary>
        /// Items are handled in list order, and the resulting entries keep that order. The list
        /// itself must not be null, because the foreach would throw.
        /// </summary>
        public void AddResultItems(IReadOnlyList<GainsResultItem> items)
        {
            foreach (GainsResultItem itemIt in items)
            {
                // Type patterns are tried top to bottom, and the first match wins. Items matching
                // no case add no entries.
                switch (itemIt)
                {
                    // If ChargeModeChange is above zero, the first PowerSwitchedResultItem
                    // anywhere in the same list is attached. For example, ChargeModeChange 2 with
                    // a switched item present gives four entries, while 0 gives only the two power
                    // entries. Several power items in one list all pick up the same first switched
                    // item.
                    case PowerResultItem powerPluggedIn:
                        _GainsReport.Gains.AddRange(
                            AddPowerItem(powerPluggedIn, powerPluggedIn.ChargeModeChange > 0
                                ? items.Select(item => item).FirstOrDefault(item => item is PowerSwitchedResultItem) as PowerSwitchedResultItem
                                : null));
                        break;
                    case UpdResultItem updResultItem:
                        _GainsReport.Gains.AddRange(AddUpdItem(updResultItem));
                        break;
                    case AudioResultItem audioResultItem:
                        _GainsReport.Gains.AddRange(AddAudioItem(audioResultItem));
                        break;
                    case NetworkResultItem networkResultItem:
                        _GainsReport.Gains.AddRange(AddNetworkItem(networkResultItem));
                        break;
                    case AdaptiveWorkloadOptimizationResultItem adaptiveWorkloadOptimizationResultItem:
                        _GainsReport.Gains.AddRange(AddAdaptiveWorkloadOptimizationItem(adaptiveWorkloadOptimizationResultItem));
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a GainsItem for each part of PowerResultItem.
        /// </summary>
        /// <param name="power">PowerResultItem to get the information from.</param>
        /// <returns>List of new GainsItems.</returns>
        private List<GainsItem> AddPowerItem(PowerResultItem power, PowerSwitchedResultItem powerSwitch)
        {
            // Each argument is checked for null on its own, so the power pair and the switched
            // pair can each be present or absent.
            List<GainsItem> gainsItems = new List<GainsItem>();

            if (power != null)
            {
                // The count is formatted with ToString, while CurrentMode is stored as the string
                // already on the item.
                gainsItems.Add(new GainsItem(new Path<Dot>(_PowerContractName, "ChargeModeChange").ToString(),
                    power.ChargeModeChange.ToString(),
                    _UnitsCount));
                gainsItems.Add(new GainsItem(new Path<Dot>(_PowerContractName, "CurrentMode").ToString(),
                    power.CurrentMode,
                    _UnitsString));
            }

            if (powerSwitch != null)
            {
                // Switched entries get an extra path segment under the power contract name, so
                // they are kept apart from the plain power entries.
                gainsItems.Add(new GainsItem(new Path<Dot>(_PowerContractName, _PowerSwitchedContractName, "FromMode").ToString(),
                    powerSwitch.FromMode,
                    _UnitsString));
                gainsItems.Add(new GainsItem(new Path<Dot>(_PowerContractName, _PowerSwitchedContractName, "ToMode").ToString(),
                    powerSwitch.ToMode,
                    _UnitsString));
            }

            return gainsItems;
        }

        /// <summary>
        /// Adds a GainsItem for each part of UpdResultItem.
        /// </summary>
        /// <param name="upd">UpdResultItem to get the information from.</param>
        /// <returns>List of new GainsItems.</returns>
        private List<GainsItem> AddUpdItem(UpdResultItem upd)
        {
            List<GainsItem> gainsItems = new List<GainsItem>();

            if (upd != null)
            {
                // Both counts are written under the presence detection contract name, using the
                // constant field names rather than the item's property names.
                gainsItems.Add(new GainsItem(new Path<Dot>(_UpdContractName, _UpdWalkAwayLockTriggeredCountName).ToString(), upd
                        .WalkAwayLockTriggerredCount.ToString(),
                    _UnitsCount));
                gainsItems.Add(new GainsItem(new Path<Dot>(_UpdContractName, _UpdOnlookerDetectedTriggeredCountName).ToString(), upd
                        .OnlookerDetectedTriggerredCount.ToString(),
                    _UnitsCount));
            }

            return gainsItems;
        }

        /// <summary>
        /// Adds a GainsItem for each part of AudioResultItem.
        /// </summary>
        /// <param name="audio">AudioResultItem to get the information from.</param>
        /// <returns>List of new GainsItems.</returns>
        private List<GainsItem> AddAudioItem(AudioResultItem audio)
        {
            List<GainsItem> gainsItems = new List<GainsItem>();

            if (audio != null)
            {
                // Total filtering time is rounded down to whole minutes; for example, 2 minutes 59
                // seconds gives TotalMinutes 2.98, which reports as 2.
                int noiseFilteredMinutes = Convert.ToInt32(Math.Floor(audio.SumOfNoiseFilteringTime.TotalMinutes));
                gainsItems.Add(new GainsItem(new Path<Dot>(_AudioContractName, "SumOfNoiseFilteringTime").ToString(),
                    noiseFilteredMinutes.ToString(), _UnitsMinute));
            }

            return gainsItems;
        }

        /// <summary>
        /// Adds a GainsItem for each part of NetworkResultItem.
        /// </summary>
        /// <param name="network">NetworkResultItem to get the information from.</param>
        /// <returns>List of new GainsItems.</returns>
        private List<GainsItem> AddNetworkItem(NetworkResultItem network)
        {
            List<GainsItem> gainsItems = new List<GainsItem>();

            if (network != null)
            {
                // The score is labelled as a percent and the three counters as counts, all
                // formatted with ToString.
                gainsItems.Add(new GainsItem(new Path<Dot>(_NetworkContractName, "NetworkScore").ToString(), network.NetworkScore.ToString(), _UnitsPercent));
                gainsItems.Add(new GainsItem(new Path<Dot>(_NetworkContractName, "NetworkScoreCount").ToString(), network.NetworkScoreCount.ToString(), _UnitsCount));
                gainsItems.Add(new GainsItem(new Path<Dot>(_NetworkContractName, "VoiceModeCount").ToString(), network.VoiceModeCount.ToString(), _UnitsCount));
                gainsItems.Add(new GainsItem(new Path<Dot>(_NetworkContractName, "DataPrioritizationCount").ToString(), network.DataPrioritizationCount.ToString(), _UnitsCount));
            }

            return gainsItems;
        }

        /// <summary>
        /// Adds a GainsItem for each part of AdaptiveWorkloadOptimizationResultItem.
        /// </summary>
        /// <param name="adaptive">AdaptiveWorkloadOptimizationResultItem to get the information from.</param>
        /// <returns>List of new GainsItems.</returns>
        private List<GainsItem> AddAdaptiveWorkloadOptimizationItem(AdaptiveWorkloadOptimizationResultItem adaptive)
        {
            List<GainsItem> gainsItems = new List<GainsItem>();

            if (adaptive != null)
            {
                // A single activation count entry is emitted per adaptive workload item.
                gainsItems.Add(new GainsItem(new Path<Dot>(_AdaptiveWorkloadOptimizationContractName, _ActivatedCountName).ToString(),
                    adaptive.ActivatedCount.ToString(), _UnitsCount));
            }

            return gainsItems;
        }
    }
} //namespace

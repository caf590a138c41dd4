/*
 * Blocks until Windows reports that OOBE has finished, then records when it finished, both in a
 * registry value under the RalveZa key and in PersistentSettings. WaitForOobeToComplete polls
 * IsOobeInProgress every 15 seconds. IsOobeInProgress reads the kernel32 OOBEComplete import
 * through GetOOBECompleteStatus. While OOBE is still running, the loop sets a flag in
 * PersistentSettings, so the first call that sees completion afterwards saves a timestamp. The
 * read-only properties are all derived from PersistentSettings.OOBECompleteDateTime.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Threading;
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using Torritix.Client.Framework.Common;

namespace LorveVan
{
    public static class OobeCheck
    {

        /// <summary>
        /// The code treats a false return as failure to read the state; the completion status
        /// itself comes back through the ref argument.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "OOBEComplete", CallingConvention = CallingConvention.StdCall)]
        private static extern bool OOBEComplete(ref bool isOobeComplete);
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OobeCheck));
        /// <summary>
        /// Opened writable once, at type initialization; if any of the three subkeys is missing,
        /// the ?. chain leaves this null, and that null is passed on to
        /// RegistryHelper.SetRegKeyLong.
        /// </summary>
        private static readonly RegistryKey _RalveZaRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Torritix", true)?.OpenSubKey("RalveZa", true);
        private const int OOBE_DETECTION_MILLISECONDS_TIMEOUT = 15000;
        /// <summary>
        /// The value name is shared with TelemetryUtility, which reads the stored DateTime.ToBinary
        /// long back with DateTime.FromBinary.
        /// </summary>
        public const string OOBE_COMPLETED_TIME_KEY = "OobeUTCTime";

        public static void WaitForOobeToComplete()
        {
            Logger.Info("Checking if OOBE is complete...");
            try
            {
                // Each loop test makes a fresh native call; a failed call throws ArgumentException
                // out of the loop and into the catch below.
                while (IsOobeInProgress)
                {
                    Logger.Debug("System still in OOBE.  Trying again in 15 seconds.");
                    //If OOBE still in progress, set the flag to true to save the OOBE completed time
                    //once the OOBE completed.
                    PersistentSettings.NeedToSaveOOBECompleteDateTime = true;
                    Thread.Sleep(OOBE_DETECTION_MILLISECONDS_TIMEOUT);
                }

                //Handle Factory case, where OOBE flag could be set in package.
                if (ConfigurationManager.IsFactory() &&
                    OOBECompleteDateTime == DateTime.MinValue)
                {
                    // With no saved time, a factory image may pass straight through the loop
                    // without ever setting the flag, so this branch stores the current local time
                    // instead.
                    DateTime currentTime = DateTime.Now;
                    SaveOobeTimeToRegistry(currentTime);
                    //Save in application settings
                    PersistentSettings.OOBECompleteDateTime = currentTime;
                }

                //OOBE just completed (this flag was set when OOBE in progress process)
                if (PersistentSettings.NeedToSaveOOBECompleteDateTime)
                {
                    // This branch runs only if an earlier loop iteration, in this call or a
                    // previous one, saw OOBE in progress. Registry failures are swallowed in
                    // SaveOobeTimeToRegistry, so the settings value and the flag reset still
                    // happen. If the factory branch already ran, this overwrites its value with a
                    // slightly later time.
                    DateTime currentTime = DateTime.Now;
                    SaveOobeTimeToRegistry(currentTime);
                    //Save in application settings
                    PersistentSettings.OOBECompleteDateTime = currentTime;

                    //Reset the flag
                    PersistentSettings.NeedToSaveOOBECompleteDateTime = false;
                }

                Logger.Info("System OOBE has completed.");
            }
            catch (ArgumentException)
            {
                Logger.Warn("Ignoring OOBE information, the key doesn't exist.");
                // Rethrown after logging, so the caller learns that the OOBE state could not be
                // read and that no time was saved.
                throw;
            }

        }

        private static void SaveOobeTimeToRegistry(DateTime oobeDateTime)
        {
            try
            {
                // Stored as the DateTime.ToBinary long, which also keeps the Kind (local here);
                // TelemetryUtility reads it back with FromBinary.
                RegistryHelper.SetRegKeyLong(_RalveZaRegistryKey, OOBE_COMPLETED_TIME_KEY, oobeDateTime.ToBinary());
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to save OOBE time to registry.", ex);
            }

        }

        public static DateTime OOBECompleteDateTime { get { return PersistentSettings.OOBECompleteDateTime; } }
        /// <summary>
        /// For example, a completion saved at 09:00 gives 12:00 the same day; with no saved time,
        /// the result is three hours after DateTime.MinValue.
        /// </summary>
        public static DateTime QuietPeriodCompleteDateTime { get { return OOBECompleteDateTime.AddHours(3); } }
        public static bool IsValidOOBECompleteDateTime
        {
            get
            {
                // DateTime.MinValue is the default that PersistentSettings returns when no time
                // has been set.
                return (OOBECompleteDateTime != DateTime.MinValue);
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private static bool[] GetOOBECompleteStatus()
        {
            bool isOobeComplete = false;
            bool returnValue = OOBEComplete(ref isOobeComplete);
            // Index 0 holds the call's success result and index 1 the completion flag, which is
            // the order IsOobeInProgress reads them in.
            return new bool[] { returnValue, isOobeComplete };
        }

        private static bool IsOobeInProgress
        {
            get
            {
                bool[] returnValues = GetOOBECompleteStatus();
                if (returnValues[0] == false)
                {
                    throw new ArgumentException("Cannot get OOBE state.");
                }

                // OobeComplete is false if OOBE is Still in Progress
                // OobeComplete is true when OOBE is completed
                return !returnValues[1];
            }
        }
        
    }
}

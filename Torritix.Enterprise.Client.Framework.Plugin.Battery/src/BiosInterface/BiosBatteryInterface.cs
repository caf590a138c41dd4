/*
 * Wraps the BiosDiagnostics interface for the battery plugin's analytics queries and initializes
 * it lazily. A per-object flag records whether DiagsBiosInterfaceInitialize succeeded. When the
 * flag is clear, the two query methods run Uninitalize and then Initalize before calling through.
 * Initalize and Uninitalize report failure by throwing BiosBatteryInterfaceException. The query
 * methods catch every exception, log it and return false or null, so their callers never see one.
 * The Instance property builds a new object on each read, so objects obtained that way do not
 * share the flag.
 */
using System;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Battery plugin bios interface
    /// </summary>
    /// ------------------------------------------------------------------------
    public class BiosBatteryInterface: IBiosBatteryInterface
    {
        /// ------------------------------------------------------------------------
        /// <summary>
        /// Logger for BiosBatteryInteface
        /// </summary>
        /// ------------------------------------------------------------------------
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BiosBatteryInterface));

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Bios interrface instance
        /// </summary>
        /// ------------------------------------------------------------------------
        private readonly IBiosDiagnosticsInterface _Intf;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Keeps track if bios interface is initialized otherwise errors occur 
        /// thrown when calling methods prior to initialization.
        /// </summary>
        /// ------------------------------------------------------------------------
        private bool _InterfaceInitialized;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Returns a new instance of BiosBatteryInterface
        /// </summary>
        /// ------------------------------------------------------------------------
        public static BiosBatteryInterface Instance { get {
            // Each read of Instance runs the constructor again, so two reads give two objects, and
            // each starts uninitialized.
            return new BiosBatteryInterface();
        } }


        /// ------------------------------------------------------------------------
        /// <summary>
        /// Initializes the BiosBatteryInterace class
        /// </summary>
        /// ------------------------------------------------------------------------
        public BiosBatteryInterface()
        {
            // The constructor only stores the interface; no BIOS call happens until Initalize or
            // one of the queries runs.
            _Intf = BiosDiagnostics.Instance;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Initializes the interface for bios calls
        /// </summary>
        /// ------------------------------------------------------------------------
        public void Initalize()
        {
            bool success;
            // A call after a successful one returns at once, so DiagsBiosInterfaceInitialize runs
            // at most once until Uninitalize clears the flag.
            if (_InterfaceInitialized)
            {
                return;
            }
            try
            {
                success = _Intf.DiagsBiosInterfaceInitialize();
                if(success == true)
                {
                    _InterfaceInitialized = true;
                }
                else
                {
                    _Logger.Error("BiosBatteryInterface: System information interface failed to initialize correctly");
                    // This exception is thrown inside the try, so the catch below also handles it:
                    // the failure is logged twice, and the caller receives a second
                    // BiosBatteryInterfaceException whose inner exception is this one.
                    throw new BiosBatteryInterfaceException(
                  "System information interface failed to initialize correctly");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("BiosBatteryInterface: System information interface failed to initialize correctly", ex);
                // Any exception from the BIOS call is wrapped here, so callers only need to catch
                // BiosBatteryInterfaceException.
                throw new BiosBatteryInterfaceException(
                    "System information interface failed to initialize correctly", ex);
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// un-initializes the interface for bios calls
        /// </summary>
        /// ------------------------------------------------------------------------
        public void Uninitalize()
        {
            try
            {
                // The flag is cleared before the BIOS call, so even if uninitialization throws,
                // the next query will try a fresh initialization.
                _InterfaceInitialized = false;
                _Intf.DiagsBiosIntefaceUninitialize();
            }            
            catch (Exception ex)
            {
                _Logger.Error("BiosBatteryInterface: Error in system information interface uninitialize path", ex);
                throw new BiosBatteryInterfaceException(
                    "Error in system information interface uninitialize path", ex);
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Check if battery Analytics is supported for given input
        /// </summary>
        /// <param name="locBatt"></param>
        /// <returns></returns>
        /// ------------------------------------------------------------------------
        public bool BatteryCheckForAnalytics(byte locBatt)
        {
            try
            {
                // When the object is not initialized, the interface is first uninitialized and
                // then initialized; if Initalize throws, the catch below turns that into a false
                // result.
                if (_InterfaceInitialized == false)
                {
                    Uninitalize();
                    Initalize();
                }
                return _Intf.BatteryCheckForAnalytics(locBatt);
            }
            catch (Exception ex)
            {
                _Logger.Error("BiosBatteryInterface: Unexpected error in BatteryCheckForAnalytics method:", ex);
                // False therefore means either that analytics is not supported for locBatt or that
                // the call failed; only the log tells the two cases apart.
                return false;
            }
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Returns data from either Battery Analytics Table 0 or Table 1 based on the 
        /// locBatt. 
        /// </summary>
        /// <param name="locBatt">Table information</param>
        /// <returns></returns>
        /// ------------------------------------------------------------------------
        public byte[] BatteryGetAnalyticsInfo(byte locBatt)
        {
            byte[] pdata = null;

            try
            {
                if (_InterfaceInitialized == false)
                {
                    Uninitalize();
                    Initalize();
                }

                // A false return from the BIOS call discards whatever was written to pdata, so
                // callers get either the BIOS data or null.
                if (_Intf.BatteryGetAnalyticsInfo(locBatt, out pdata) == false)
                {
                    pdata = null;
                }
                return pdata;
            }
            catch (Exception ex)
            {
                // Initialization failures also end here, so callers get null rather than an
                // exception.
                _Logger.Error("BiosBatteryInterface: Unexpected error in BatteryGetAnalyticsInfo method", ex);
                pdata = null;
                return pdata;
            }
        }
    }
}

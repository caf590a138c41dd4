using System;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Base for every alert decoded from a BIOS word array; word 0 always holds the category, and
    /// each subclass defines where its cause and other words sit.
    /// </summary>
    public abstract class MessageBase
    {
        /// <summary>
        /// Describes the cause of the message to be reported
        /// </summary>
        public abstract Enum Cause { get; }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public abstract string Message { get; }

        /// <summary>
        /// Array of words parsed from the BIOS Alert data.
        /// </summary>
        protected ushort[] Data { get; private set; }

        /// <summary>
        /// Describes the category (type) of the alert being reported.
        /// </summary>
        public UserMessageCategory Category { get { return (UserMessageCategory)Data[0]; } }

        /// <summary>
        /// A short description of the cause, which can be used for identification purposes.
        /// </summary>
        public virtual string FriendlyName { get { return string.Format("{0}_{1}", Category, Cause); } }

        /// <summary>
        /// The URL needed to support the alert case, if required. This is optional and should be accessed with IsNullOrEmpty(Url)
        /// </summary>
        public string Url { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the MessageBase class.
        /// </summary>
        /// <param name="data">Array of words taken from the contents of the BIOS Alert.</param>
        protected MessageBase(ushort[] data)
        {
            // The array is kept as given, not copied; every property reads it lazily, so a null or
            // short array fails on first access rather than here.
            Data = data;
        }

        /// <summary>
        /// Converts an array of words returned by BIOS into a status change message object of the correct type.
        /// </summary>
        /// <param name="data">An array of words</param>
        /// <returns>an instance of a message object reporting that the status of a feature has changed</returns>
        internal static MessageBase ParseStatusChange(ushort[] data)
        {
            // Status changes carry no category word, so they bypass the category switch in
            // ParseData and always become StatusChange.
            return new StatusChange(data);
        }

        /// <summary>
        /// Converts an array of words returned by BIOS into a message object of the correct type.
        /// </summary>
        /// <param name="data">An array of words</param>
        /// <returns>an instance of a message object matching the alert category, or null if the category is not handled</returns>
        internal static MessageBase ParseData(ushort[] data)
        {
            // Stays null for category 7, 15 and any value above 17, so callers must handle a null
            // result.
            MessageBase result = null;
            // Throws IndexOutOfRangeException on an empty array and NullReferenceException on
            // null; nothing is checked first.
            UserMessageCategory category = (UserMessageCategory)data[0];
            switch (category)
            {
                // Notebook and dock adapters share one class; the category word later picks which
                // adapter name is placed into the message.
                case UserMessageCategory.NotebookAdapter:
                    result = new SingleAdapterAlert(data);
                    break;
                case UserMessageCategory.DockAdapter:
                    result = new SingleAdapterAlert(data);
                    break;
                case UserMessageCategory.DualAdapter:
                    result = new DualAdapterAlert(data);
                    break;
                // All three battery categories share one class; only the BatteryUnknown message
                // differs by category.
                case UserMessageCategory.NotebookBattery:
                    result = new BatteryAlert(data);
                    break;
                case UserMessageCategory.SliceBattery:
                    result = new BatteryAlert(data);
                    break;
                case UserMessageCategory.DualBattery:
                    result = new BatteryAlert(data);
                    break;
                case UserMessageCategory.Dock:
                    result = new DockAlert(data);
                    break;
                case UserMessageCategory.UsbCStatus:
                    result = new UsbCAlert(data);
                    break;
                case UserMessageCategory.FanFailure:
                    result = new FanFailureAlert(data);
                    break;
                case UserMessageCategory.DockPower:
                    result = new DockPowerAlert(data);
                    break;
                case UserMessageCategory.WirelessCharging:
                    result = new WirlessChargingAlert(data);
                    break;
                case UserMessageCategory.PrivacyScreen:
                    result = new PrivacyScreenAlert(data);
                    break;
                case UserMessageCategory.UsttModeChange:
                    result = new UsttModeChangeAlert(data);
                    break;
                case UserMessageCategory.Privacy:
                    result = new PrivacyAlert(data);
                    break;
                case UserMessageCategory.AlsStatusChange:
                    result = new AlsStatusChange(data);
                    break;
                case UserMessageCategory.CameraShutterStatus:
                    result = new CameraShutterStatusAlert(data);
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Describes the categories of BIOS Alerts that can be reported, they behave as messages of interest to the user
    /// </summary>
    public enum UserMessageCategory : ushort
    {
        /// <summary>
        /// Notebook Adapter
        /// </summary>
        NotebookAdapter = 0,

        /// <summary>
        /// Dock Adapter
        /// </summary>
        DockAdapter = 1,

        /// <summary>
        /// Dual Adapter
        /// </summary>
        DualAdapter = 2,

        /// <summary>
        /// Notebook Battery
        /// </summary>
        NotebookBattery = 3,

        /// <summary>
        /// Slice Battery
        /// </summary>
        SliceBattery = 4,

        /// <summary>
        /// Dual Battery
        /// </summary>
        DualBattery = 5,

        /// <summary>
        /// Dock
        /// </summary>
        Dock = 6,

        /// <summary>
        /// USB Status
        /// </summary>
        UsbCStatus = 8,

        /// <summary>
        /// FAN Status
        /// </summary>
        FanFailure = 9,

        /// <summary>
        /// Dock Power
        /// </summary>
        DockPower = 10,

        /// <summary>
        /// Wireless Charging
        /// </summary>
        WirelessCharging = 11,

        /// <summary>
        /// Privacy Screen
        /// </summary>
        PrivacyScreen = 12,

        /// <summary>
        /// USTT Mode Changed
        /// </summary>
        UsttModeChange = 13,

        /// <summary>
        /// Privacy Feature Control
        /// </summary>
        Privacy = 14,

        /// <summary>
        /// ALS Status
        /// </summary>
        AlsStatusChange = 16,

        /// <summary>
        /// Camera Shutter Status
        /// </summary>
        CameraShutterStatus = 17,

    }


}

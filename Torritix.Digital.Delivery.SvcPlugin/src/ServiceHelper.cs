/*
 * Declares managed mirrors of the Windows service-trigger structures and enums used with
 * ChangeServiceConfig2. A SERVICE_TRIGGER_INFO points to an array of SERVICE_TRIGGER entries, and
 * each of those may point to an array of data items. The caller must allocate and lay out the
 * memory behind every pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Digital.Delivery.SvcPlugin
{
    /// <summary>
    /// Sequential layout keeps field order as in the native struct so it can be marshaled directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_TRIGGER_INFO
    {
        /// <summary>
        /// Number of SERVICE_TRIGGER entries in the array that pTriggers points to.
        /// </summary>
        public uint cTriggers;

        public IntPtr pTriggers;

        public IntPtr pReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_TRIGGER
    {
        public ServiceTriggerType dwTriggerType;

        public ServiceTriggerAction dwAction;

        /// <summary>
        /// Points to a GUID that narrows the trigger type.
        /// </summary>
        public IntPtr pTriggerSubtype;

        /// <summary>
        /// Count of SERVICE_TRIGGER_SPECIFIC_DATA_ITEM entries at pDataItems.
        /// </summary>
        public uint cDataItems;

        public IntPtr pDataItems;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_TRIGGER_SPECIFIC_DATA_ITEM
    {
        public ServiceTriggerDataType dwDataType;

        /// <summary>
        /// Byte length of the buffer that pData points to.
        /// </summary>
        public uint cbData;

        public IntPtr pData;
    }

    public enum ServiceTriggerType : uint
    {
        /// <summary>
        /// The members after this one number themselves in order, so IP address availability is 2
        /// and network endpoint is 6, while custom skips to 20.
        /// </summary>
        SERVICE_TRIGGER_TYPE_DEVICE_INTERFACE_ARRIVAL = 1,
        SERVICE_TRIGGER_TYPE_IP_ADDRESS_AVAILABILITY,
        SERVICE_TRIGGER_TYPE_DOMAIN_JOIN,
        SERVICE_TRIGGER_TYPE_FIREWALL_PORT_EVENT,
        SERVICE_TRIGGER_TYPE_GROUP_POLICY,
        SERVICE_TRIGGER_TYPE_NETWORK_ENDPOINT,
        SERVICE_TRIGGER_TYPE_CUSTOM = 20
    }

    public enum ServiceTriggerAction : uint
    {
        SERVICE_TRIGGER_ACTION_SERVICE_START = 1,
        /// <summary>
        /// Implicitly 2, one above service start.
        /// </summary>
        SERVICE_TRIGGER_ACTION_SERVICE_STOP
    }

    public enum ServiceTriggerDataType : uint
    {
        SERVICE_TRIGGER_DATA_TYPE_BINARY = 1,
        SERVICE_TRIGGER_DATA_TYPE_STRING
    }

    // Indicate what portion of the service configuration information we want to set or query
    // See https://docs.microsoft.com/en-us/windows/desktop/api/winsvc/nf-winsvc-changeserviceconfig2a#remarks
    [Flags]
    public enum ServiceConfig2InfoLevel : uint
    {
        SERVICE_CONFIG_DESCRIPTION = 1,                  // LPSERVICE_DESCRIPTION;
        SERVICE_CONFIG_FAILURE_ACTIONS = 2,              // LPSERVICE_FAILURE_ACTIONS
        SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 3,      // LPSERVICE_DELAYED_AUTO_START_INFO
        SERVICE_CONFIG_FAILURE_ACTIONS_FLAG = 4,         // LPSERVICE_FAILURE_ACTIONS_FLAG
        SERVICE_CONFIG_SERVICE_SID_INFO = 5,             // LPSERVICE_SID_INFO
        SERVICE_CONFIG_REQUIRED_PRIVILEGES_INFO = 6,     // LPSERVICE_REQUIRED_PRIVILEGES_INFO
        SERVICE_CONFIG_PRESHUTDOWN_INFO = 7,             // LPSERVICE_PRESHUTDOWN_INFO
        SERVICE_CONFIG_TRIGGER_INFO = 8,                 // LPSERVICE_TRIGGER_INFO	
        SERVICE_CONFIG_PREFERRED_NODE = 9                // LPSERVICE_PREFERRED_NODE
    }
}

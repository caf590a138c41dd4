namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants
{
    /// <summary>
    /// Status codes are grouped by range. 0 is success, 100 to 199 are informational, and 1000 and
    /// above are errors. Each block of a hundred covers one area: 1100 ACPI, 1300 buffers, 1600
    /// CPC, 2100 MSR, 3000 I/O, 3100 WS, 3700 sessions. The numbers must keep matching the codes
    /// the native side returns, so never renumber them.
    /// </summary>
    public enum ReturnCodes
    {
        ESIF_OK = 0, // Success
        RETURN_IPFCORE_SUCCESS = ESIF_OK,
        ESIF_I_ACPI_TRIP_POINT_NOT_PRESENT = 100, // ACPI did not trip at the correct temperature
        ESIF_I_ACPI_OBJECT_NOT_PRESENT = 101, // The ACPI object is not present and therefore not evaluated
        /// <summary>
        /// These values are chained. 101 + 1 = 102 for ESIF_I_AGAIN, then 103 for
        /// ESIF_I_MSR_AFFINITY and 104 for ESIF_I_INIT_PAUSED. Changing
        /// ESIF_I_ACPI_OBJECT_NOT_PRESENT shifts all three, and a new member with no value placed
        /// among them takes the next number and can collide.
        /// </summary>
        ESIF_I_AGAIN = (ESIF_I_ACPI_OBJECT_NOT_PRESENT + 1), // Ignore for now and return ESIF_AGAIN during iteration
        /// <summary>
        /// This is the informational twin of ESIF_E_MSR_AFFINITY (2102). 103 and 2102 describe the
        /// same condition at different severities.
        /// </summary>
        ESIF_I_MSR_AFFINITY = (ESIF_I_AGAIN + 1), // An MSR thread affinity error occurred. The next evaluation may succeed
        ESIF_I_INIT_PAUSED = (ESIF_I_MSR_AFFINITY + 1), // Initialization is paused pending conditions (eg. MSR driver startup)
        ESIF_E_NOT_IMPLEMENTED = 1000, // Feature not implemented
        ESIF_E_NO_LOWER_FRAMEWORK = 1001, // No lower framework
        ESIF_E_NOT_SUPPORTED = 1002, // Endpoint may exist, but is not available on this particular platform.
        ESIF_E_UNSPECIFIED = 1003, // An unspecified error occurred, check the log file or test client output for details.
        ESIF_E_INVALID_HANDLE = 1004, // Invalid handle
        /// <summary>
        /// ESIF_E_ITERATION_DONE and ESIF_E_STOP_POLL sit in the error range, but their meaning is
        /// the normal end of an iteration or a poll.
        /// </summary>
        ESIF_E_ITERATION_DONE = 1005, // Iteration complete
        ESIF_E_STOP_POLL = 1006, // Stop polling
        ESIF_E_ORDERED_INSERT = 1007, // Ordered insert error
        ESIF_E_API_ERROR = 1008, // Internal framework API errors.
        ESIF_E_MAXIMUM_CAPACITY_REACHED = 1009, // Maximum capacity was reached.
        ESIF_E_DISABLED = 1010, // This endpoint is disabled.
        ESIF_E_NOT_INITIALIZED = 1011, // This component has not been initialized.
        ESIF_E_NO_ACPI_SUPPORT = 1100, // The ACPI interface not supported
        ESIF_E_NO_ACPII_SUPPORT = 1101, // ACPII is not supported (i.e. PEM Threshold does not exist)
        ESIF_E_NO_ACPI5_SUPPORT = 1102, // ACPI5 is not supported (i.e. ACPI version is not 5.0 or newer)
        ESIF_E_ACPI_RESULT_TYPE = 1103, // The ACPI object result data type was invalid
        ESIF_E_ACPI_REQUEST_TYPE = 1104, // The ACPI object request data type was invalid
        ESIF_E_ACPI_EVAL_FAILURE = 1105, // The ACPI object evaluation failed
        ESIF_E_ACPI_OBJECT_NOT_FOUND = 1106, // The ACPI object was not found
        ESIF_E_UNSUPPORTED_ACPI_NOTIFY_EVENT = 1107,
        ESIF_E_ACTION_NOT_IMPLEMENTED = 1200, // This action has not yet been implemented
        ESIF_E_OVERFLOWED_RESULT_TYPE = 1201, // The result type wasn't large enough to hold a result value
        ESIF_E_UNSUPPORTED_ACTION_TYPE = 1202, // This action does not support the requested type
        ESIF_E_UNSUPPORTED_REQUEST_DATA_TYPE = 1203, // This action does not support the requested data type
        ESIF_E_UNSUPPORTED_RESULT_DATA_TYPE = 1204, // This action does not support the results data type
        ESIF_E_INVALID_REQUEST_TYPE = 1205, // Specified Request is invalid for this object
        ESIF_E_XFORM_NOT_AVAILABLE = 1206, // Specified transform is not available for this object
        ESIF_E_REQUEST_DATA_OUT_OF_BOUNDS = 1207, // The Request Data is out of bounds for the specified primitive tuple
        ESIF_E_ACTION_ALREADY_STARTED = 1208,
        ESIF_E_APP_ALREADY_STARTED = 1209,
        ESIF_E_NEED_LARGER_BUFFER = 1300, // The internal buffer was not large enough to hold the function result
        ESIF_E_NEED_BINARY_BUFFER = 1301, // The request buffer requires binary data
        ESIF_E_REQ_SIZE_TYPE_MISTMATCH = 1302,
        ESIF_E_COMPRESSION_ERROR = 1303,
        ESIF_E_CALLBACK_IS_NULL = 1400, // A callback function pointer was NULL
        ESIF_E_COMMAND_DATA_INVALID = 1500, // One or more command line arguments is invalid
        ESIF_E_DSP_ALREADY_LOADED = 1501, // A DSP of the same specification, platform, and version has already been loaded.
        ESIF_E_CPC_SHORT = 1600, // The CPC was shorter than the CpcHeader indicated
        ESIF_E_CPC_SIZE_INVALID = 1601, // The CpcHeader->size field contained an invalid value
        ESIF_E_CPC_SIGNATURE = 1602, // The CpcHeader->signature field was not VALID_CPC_SIGNATURE
        ESIF_E_CPC_PRIMITIVE_SIZE_INVALID = 1603, // A CpcPrimitiveTuple contained an invalid field
        ESIF_E_IPC_DATA_INVALID = 1700, // An IPM message argument was invalid
        ESIF_E_NO_MEMORY = 1800, // Insufficient memory
        ESIF_E_NO_CREATE = 1801,
        ESIF_E_NO_MMIO_SUPPORT = 1900, // The MMIO interface not supported
        ESIF_E_NO_MBI_SUPPORT = 2000, // The MBI interface not supported
        ESIF_E_MSR_IO_FAILURE = 2100, // An MSR input/output operation failed
        ESIF_E_MSR_MULTI_VALUES = 2101, // An MSR operation applies to multiple processors and returns multiple values
        ESIF_E_MSR_AFFINITY = 2102, // An MSR thread affinity error occurred. The next read may succeed
        ESIF_E_PARTICIPANT_NOT_FOUND = 2200, // Participant not found
        ESIF_E_PARAMETER_IS_NULL = 2300, // One or more function parameters is zero
        ESIF_E_PARAMETER_IS_OUT_OF_BOUNDS = 2301, // One or more paramters are outside the bounds of operation
        ESIF_E_NULL_PRIMITIVE = 2400,
        ESIF_E_NEED_DSP = 2401,
        ESIF_E_PRIMITIVE_ACTION_FAILURE = 2402,
        ESIF_E_PRIMITIVE_DST_UNAVAIL = 2403, // Primitive Destination not available
        ESIF_E_PRIMITIVE_NOT_FOUND_IN_DSP = 2404,
        ESIF_E_OPCODE_NOT_IMPLEMENTED = 2405,
        ESIF_E_PRIMITIVE_NO_ACTION_SUCCESSFUL = 2406,
        ESIF_E_PRIMITIVE_NO_ACTION_AVAIL = 2407,
        ESIF_E_PRIMITIVE_SUR_NOT_FOUND_IN_DSP = 2408,
        ESIF_E_UNSUPPORTED_REQUEST_TEMP_TYPE = 2500, // This action does not support the requested temperature type
        ESIF_E_UNSUPPORTED_RESULT_TEMP_TYPE = 2501, // This action does not support the result temperature type
        ESIF_E_TIMEOUT = 2600, // A timeout occurred
        ESIF_E_NOT_TABLE = 2700, // Not a table
        ESIF_E_UNSUPPORTED_REQUEST_POWER_TYPE = 2800, // This action does not support the requested power type
        ESIF_E_UNSUPPORTED_RESULT_POWER_TYPE = 2801, // This action does not support the result power type
        ESIF_E_NEED_ALGORITHM = 2900, // Table requires an algorithm but none is available
        ESIF_E_UNSUPPORTED_ALGORITHM = 2901, // Specified algorithm is not supported
        ESIF_E_NOT_FOUND = 3000,
        ESIF_E_READONLY = 3001,
        ESIF_E_IO_ERROR = 3002,
        ESIF_E_IO_OPEN_FAILED = 3003,
        ESIF_E_IO_DELETE_FAILED = 3004,
        ESIF_E_IO_HASH_FAILED = 3005,
        ESIF_E_IO_INVALID_NAME = 3006,
        ESIF_E_IO_ALREADY_EXISTS = 3007,
        ESIF_E_WS_DISC = 3100,
        ESIF_E_WS_INIT_FAILED = 3101,
        ESIF_E_WS_SOCKET_ERROR = 3102,
        ESIF_E_WS_SERVER_ERROR = 3103,
        ESIF_E_WS_INVALID_ADDR = 3104,
        ESIF_E_WS_ALREADY_STARTED = 3105,
        ESIF_E_WS_INCOMPLETE = 3106,
        ESIF_E_WS_INVALID_REQUEST = 3107,
        ESIF_E_WS_UNAUTHORIZED = 3108,
        ESIF_E_UNSUPPORTED_REQUEST_TIME_TYPE = 3200,
        ESIF_E_UNSUPPORTED_RESULT_TIME_TYPE = 3201,
        ESIF_E_UNSUPPORTED_REQUEST_PERCENT_TYPE = 3300,
        ESIF_E_UNSUPPORTED_RESULT_PERCENT_TYPE = 3301,
        ESIF_E_IFACE_DISABLED = 3400,
        ESIF_E_IFACE_NOT_SUPPORTED = 3401,
        ESIF_E_EVENT_NOT_FOUND = 3500, // The Event handler or reference was not found.
        ESIF_E_EVENT_FILTERED = 3501, // The Event handler or reference is filtered
        ESIF_E_INVALID_ARGUMENT_COUNT = 3600,
        ESIF_E_INVALID_PARTICIPANT_ID = 3601,
        ESIF_E_INVALID_DOMAIN_ID = 3602,
        ESIF_E_INVALID_CAPABILITY_MASK = 3603,
        ESIF_E_SESSION_DISCONNECTED = 3700,
        ESIF_E_SESSION_REQUEST_FAILED = 3701,
        ESIF_E_SESSION_ALREADY_STARTED = 3702,
        ESIF_E_SESSION_PERMISSION_DENIED = 3703,
        /// <summary>
        /// This is the highest value listed. Its name marks codes from 10000 upward as reserved.
        /// </summary>
        ESIF_E_ABAT_ERRORS_RSVD = 10000
    }
}

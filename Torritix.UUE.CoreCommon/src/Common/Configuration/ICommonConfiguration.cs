namespace Torritix.UUE.CoreCommon.Common.Configuration
{ 
    using System;

    /// <summary>
    /// Interface for Common_Configuration.
    /// </summary>
    public interface ICommonConfiguration
    {
        /// <summary>
        /// Gets or sets the OD Snoozed until time stamp.
        /// </summary>
        /// <value> The Snoozed until time stamp. </value>
        DateTime ODSnoozedUntilTimeStamp { get; set; }
    }
}

using System;

namespace Torritix.Enterprise.Client.Framework.Contract.DtpAdapter
{
    /// <summary>
    /// A datatype item from a DTP query or subscription, stamped with its time.
    /// </summary>
    public partial class StampedDatatypeItem
    {
        public DateTimeOffset Timestamp;
        public string ItemId;
        public object Value;

        public StampedDatatypeItem(DateTimeOffset time, string item, object value)
        {
            this.Timestamp = time;
            this.ItemId = item;
            this.Value = value;
        }
    }

    /// <summary>
    /// A BIOS event as the DTP collects it: the raw event bytes.
    /// </summary>
    public class BiosEventData
    {
        public byte[] RawData { get; set; }
    }
}

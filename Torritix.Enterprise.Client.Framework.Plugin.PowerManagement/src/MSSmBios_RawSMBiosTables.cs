/*
 * Wraps WMI instances of the MSSmBios_RawSMBiosTables class so callers can read the raw SMBIOS
 * data block and its size. GetInstances runs a query through WmiUtils in the root/wmi namespace,
 * wraps each returned ManagementObject, and returns the wrappers in a list. The properties read
 * the wrapped object on every access rather than caching values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement
{
    [ExcludeFromCodeCoverage]
    internal class MSSmBios_RawSMBiosTables
    {
        #region Class Property Declarations

        const string WMI_QUERY_GET_ALL_RAW_SMBIOS_TABLES = "SELECT * FROM MSSmBios_RawSMBiosTables";

        const string WMI_PROPERTY_NAME_SIZE = "Size";
        const string WMI_PROPERTY_NAME_SMBIOSDATA = "SMBiosData";

        public Int32 Size
        {
            // Convert.ToInt32 turns a null property value into 0, so a missing Size reads as 0
            // rather than throwing.
            get { return Convert.ToInt32(LateBoundObject[WMI_PROPERTY_NAME_SIZE]); }
        }
        public byte[] SMBiosData
        {
            // A null property value casts to a null array, so callers must check for null before
            // indexing.
            get { return (byte[])(LateBoundObject[WMI_PROPERTY_NAME_SMBIOSDATA]); }
        }

        #endregion // Class Property Declarations

        public ManagementObject LateBoundObject { get; private set; }

        public MSSmBios_RawSMBiosTables(ManagementObject instance)
        {
            this.LateBoundObject = instance;
        }

        #region Methods

        public static IEnumerable<MSSmBios_RawSMBiosTables> GetInstances()
        {
            List<MSSmBios_RawSMBiosTables> collection = new List<MSSmBios_RawSMBiosTables>();

            // Results are collected into a List before the searcher is disposed, so enumerating
            // the returned sequence does not run the query again.
            using (var searcher = WmiUtils.GetObjectSearcherByQuery(WMI_QUERY_GET_ALL_RAW_SMBIOS_TABLES))
            {
                foreach(ManagementObject obj in searcher.Get())
                {
                    collection.Add(new MSSmBios_RawSMBiosTables(obj));
                }
            }

            return collection;
        }

        #endregion // Methods
    }
}

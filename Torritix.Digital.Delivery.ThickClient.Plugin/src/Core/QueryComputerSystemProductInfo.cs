/*
 * Reads hardware identity through WMI in the root\CIMV2 namespace: the product name from
 * Win32_ComputerSystemProduct, and a product-line label derived from the Model of
 * Win32_ComputerSystem. The two methods run separate queries and share no state, so they can be
 * called in any order. When a query returns no objects, GetPlatformName gives an empty string and
 * GetLOB gives "Torritix".
 */
using System.Management;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Core
{
    public class QueryComputerSystemProductInfo : IQueryComputerSystemProductInfo
    {
        public string GetPlatformName()
        {
            string platformName = string.Empty;

            ManagementObjectSearcher searcher = new ("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");

            // If several objects come back, the last one with a non-null Name wins; a null Name
            // keeps the earlier value.
            foreach (ManagementObject queryObj in searcher.Get())
            {
                object platformValue = queryObj.GetPropertyValue("Name");

                if (platformValue != null)
                {
                    platformName = platformValue.ToString().Trim();
                }
            }

            return platformName;
        }

        /// <summary>
        /// Maps the WMI model string to a product line by case-sensitive substring match, checked
        /// in this order with the first hit winning; no match gives "Torritix".
        /// </summary>
        public string GetLOB()
        {
            using var searcher = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");

            // Stays empty when the query returns no objects, which matches none of the names below
            // and yields "Torritix".
            string model = string.Empty;
            string lineOfBusiness = string.Empty;
            using ManagementObjectCollection collection = searcher.Get();
            // With several objects, the Model of the last one is used.
            foreach (var queryObj in collection)
            {
                model = queryObj["Model"].ToString().Trim() ?? string.Empty;
            }

            if (model.Contains("Precision"))
            {
                lineOfBusiness = "Precision";
            }
            else if (model.Contains("Optiplex"))
            {
                lineOfBusiness = "Optiplex";
            }
            else if (model.Contains("Latitude"))
            {
                lineOfBusiness = "Latitude";
            }
            else if (model.Contains("Vostro"))
            {
                lineOfBusiness = "Vostro";
            }
            else if (model.Contains("Inspiron"))
            {
                lineOfBusiness = "Inspiron";
            }
            else if (model.Contains("XPS"))
            {
                lineOfBusiness = "XPS";
            }
            else if (model.Contains("Venue"))
            {
                lineOfBusiness = "Venue";
            }
            else if (model.Contains("Alienware"))
            {
                lineOfBusiness = "Alienware";
            }
            else if (model.Contains("Aurora"))
            {
                lineOfBusiness = "Aurora";
            }
            else
            {
                lineOfBusiness = "Torritix";
            }

            return lineOfBusiness;
        }
    }
}

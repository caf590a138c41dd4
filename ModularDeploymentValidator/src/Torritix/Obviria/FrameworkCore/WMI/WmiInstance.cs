using System.Collections.Generic;
using System.ComponentModel;
using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Shared part of the early-bound WMI classes below: wraps one instance and queries instances of a class.
    /// </summary>
    public abstract class WmiInstance : Component
    {
        [Browsable(false)]
        public ManagementBaseObject LateBoundObject { get; }

        protected WmiInstance(ManagementBaseObject lateBoundObject)
        {
            LateBoundObject = lateBoundObject;
        }

        protected string GetString(string propertyName) => (string)LateBoundObject[propertyName];

        internal static List<T> Query<T>(string className, string condition, string[] selectedProperties, System.Func<ManagementBaseObject, T> create)
        {
            var result = new List<T>();
            using (var searcher = new ManagementObjectSearcher(new SelectQuery(className, condition, selectedProperties)))
            using (var instances = searcher.Get())
            {
                foreach (var instance in instances)
                {
                    result.Add(create(instance));
                }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                (LateBoundObject as System.IDisposable)?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class Win32_ComputerSystem : WmiInstance
    {
        public Win32_ComputerSystem(ManagementBaseObject lateBoundObject) : base(lateBoundObject) { }

        public string Model => GetString("Model");

        public string SystemSKUNumber => GetString("SystemSKUNumber");

        public static IEnumerable<Win32_ComputerSystem> GetInstances() => GetInstances(null);

        public static IEnumerable<Win32_ComputerSystem> GetInstances(string[] selectedProperties)
            => Query("Win32_ComputerSystem", null, selectedProperties, o => new Win32_ComputerSystem(o));

        public enum PowerManagementCapabilitiesValues
        {
            Unknown0 = 0,
            Not_Supported = 1,
            Disabled = 2,
            Enabled = 3,
            Power_Saving_Modes_Entered_Automatically = 4,
            Power_State_Settable = 5,
            Power_Cycling_Supported = 6,
            Timed_Power_On_Supported = 7,
            NULL_ENUM_VALUE = 8
        }
    }

    public class Win32_BIOS : WmiInstance
    {
        public Win32_BIOS(ManagementBaseObject lateBoundObject) : base(lateBoundObject) { }

        public string SerialNumber => GetString("SerialNumber");

        public string SMBIOSBIOSVersion => GetString("SMBIOSBIOSVersion");

        public static IEnumerable<Win32_BIOS> GetInstances() => GetInstances(null);

        public static IEnumerable<Win32_BIOS> GetInstances(string[] selectedProperties)
            => Query("Win32_BIOS", null, selectedProperties, o => new Win32_BIOS(o));
    }

    public class Win32_GroupUser : WmiInstance
    {
        public Win32_GroupUser(ManagementBaseObject lateBoundObject) : base(lateBoundObject) { }

        public ManagementPath GroupComponent => new ManagementPath(GetString("GroupComponent"));

        public static IEnumerable<Win32_GroupUser> GetInstances(string condition)
            => Query("Win32_GroupUser", condition, null, o => new Win32_GroupUser(o));
    }

    public class Win32_Group : WmiInstance
    {
        public Win32_Group(ManagementPath path) : base(new ManagementObject(path)) { }

        public string SID => GetString("SID");
    }
}

namespace Torritix.Obviria.FrameworkCore.WMI
{
using System;
using System.ComponentModel;
using System.Management;

public static class Win32_ComputerSystemExtension
{
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Indicates the specific power-related capabilities of a computer system and its associated running operating system. The values, 0=\"Unknown\", 1=\"Not Supported\", and 2=\"Disabled\" are self-explanatory. The value, 3=\"Enabled\" indicates that the power management features are currently enabled but the exact feature set is unknown or the information is unavailable. \"Power Saving Modes Entered Automatically\" (4) describes that a system can change its power state based on usage or other criteria. \"Power State Settable\" (5) indicates that the SetPowerState method is supported. \"Power Cycling Supported\" (6) indicates that the SetPowerState method can be invoked with the PowerState parameter set to 5 (\"Power Cycle\"). \"Timed Power On Supported\" (7) indicates that the SetPowerState method can be invoked with the PowerState parameter set to 5 (\"Power Cycle\") and the Time parameter set to a specific date and time, or interval, for power-on.")]
	public static Win32_ComputerSystem.PowerManagementCapabilitiesValues[] GetPowerManagementCapabilities(this Win32_ComputerSystem objThis)
	{
		System.Array arrEnumValues = (System.Array)objThis.LateBoundObject["PowerManagementCapabilities"];
		if((arrEnumValues != null))
		{
			Win32_ComputerSystem.PowerManagementCapabilitiesValues[] arrEnumNames = new Win32_ComputerSystem.PowerManagementCapabilitiesValues[arrEnumValues.Length];
			for(int i = 0; (i < arrEnumValues.Length); i = (i + 1))
			{
				arrEnumNames[i] = ((Win32_ComputerSystem.PowerManagementCapabilitiesValues)(System.Convert.ToInt32(arrEnumValues.GetValue(i))));
			}
			return arrEnumNames;
		}
		else
		{
			return null;
		}
	}
}
}

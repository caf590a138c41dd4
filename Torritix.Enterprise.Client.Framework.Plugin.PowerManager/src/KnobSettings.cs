using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager
{
    internal interface IKnobSettings
    {
        List<ThermalMode> GetSupportedThermalMode();

        string GetThermalMode();

        void SetThermalMode(object thermalMode);

        ChargingModes GetChargeMode();

        void SetChargeMode(ChargingModes chargingMode);
    }

    /// <summary>
    /// The thermal table and charge mode knobs, read and written through the BIOS DA calls.
    /// </summary>
    internal sealed class KnobSettings : IKnobSettings
    {
        private readonly IDACallInterface _DACallInterface = new DACallInterface();

        public List<ThermalMode> GetSupportedThermalMode()
        {
            ThermalMode supported = _DACallInterface.GetUserSelectableThermalTable()?.SupportedThermalModes ?? 0;
            return Enum.GetValues(typeof(ThermalMode)).Cast<ThermalMode>().Where(mode => supported.HasFlag(mode)).ToList();
        }

        public string GetThermalMode() => _DACallInterface.GetUserSelectableThermalTable()?.ThermalMode.ToString();

        public void SetThermalMode(object thermalMode)
        {
            if (!_DACallInterface.SetUserSelectableThermalTable((ThermalMode)Enum.Parse(typeof(ThermalMode), thermalMode.ToString())))
            {
                throw new InvalidOperationException($"Thermal mode {thermalMode} was not set");
            }
        }

        public ChargingModes GetChargeMode() => _DACallInterface.GetChargeMode();

        public void SetChargeMode(ChargingModes chargingMode)
        {
            if (!_DACallInterface.SetChargeMode(chargingMode))
            {
                throw new InvalidOperationException($"Charge mode {chargingMode} was not set");
            }
        }
    }
}

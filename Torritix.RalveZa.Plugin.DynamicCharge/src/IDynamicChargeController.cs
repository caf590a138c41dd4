/*
 * Declares start, stop and charging-mode calls; Start and SetChargingMode report a Result, Stop a
 * bool.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    using Torritix.Enterprise.Client.Framework.Contract;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

    public interface IDynamicChargeController
    {
        Result Start();

        bool Stop();

        Result SetChargingMode(ChargingModes chargeMode);
    }
}

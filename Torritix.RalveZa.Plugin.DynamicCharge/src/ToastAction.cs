/*
 * Lists the two toast answers about charge mode: yes is 0, no is 1.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    public enum ToastAction
    {
        ChargeModeYes = 0,
        ChargeModeNo
    }
}

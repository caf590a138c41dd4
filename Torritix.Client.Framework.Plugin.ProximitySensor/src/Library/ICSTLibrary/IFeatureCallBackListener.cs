/*
 * Extends the Intel.Cst.Client feature callback with a settable success flag, error type and error
 * description, plus a Reset method.
 */
using Intel.Cst.Client;
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSTLibrary
{
    public interface IFeatureCallBackListener : IFeatureCallback
    {
        bool Success { get; set; }
        string ErrorType { get; set; }
        string ErrorDescription { get; set; }
        void Reset();
    }
}

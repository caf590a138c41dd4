/*
 * Extends the ContextSensingClient feature callback with a settable success flag, error type and
 * error description, plus a Reset method.
 */
using ContextSensingClient;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSSLibrary
{
    public interface IFeatureCallBackListener : IFeatureCallback
    {
        bool Success { get; set; }
        string ErrorType { get; set; }
        string ErrorDescription { get; set; }
        void Reset();
    }
}

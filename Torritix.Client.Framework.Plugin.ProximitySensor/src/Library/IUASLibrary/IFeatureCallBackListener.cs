/*
 * Extends the HumanPresenceServiceClient feature callback with a settable success flag, error type
 * and error description, plus a Reset method.
 */
using HumanPresenceServiceClient;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.IUASLibrary
{
    public interface IFeatureCallBackListener : IFeatureCallback
    {
        bool Success { get; set; }
        string ErrorType { get; set; }
        string ErrorDescription { get; set; }
 
        void Reset();
    }
}

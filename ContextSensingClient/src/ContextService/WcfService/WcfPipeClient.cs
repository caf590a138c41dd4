/*
 * Defines the WCF duplex contract. IRemoteSensing holds the request operations the client calls,
 * and IRemoteSensingCallback holds the one-way notifications the service pushes back, which the
 * WCF*CallbackHandler classes implement.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace ContextService.WcfService
{
    using ContextSensingClient;

    /// <summary>
    /// The Namespace value is part of the contract's identity, so it must match the service side
    /// for messages to be dispatched.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IRemoteSensingCallback), Namespace = "net.pipe://localhost/v1/sensing/hup")]
    internal interface IRemoteSensing
    {
        [OperationContract(IsOneWay = false)]
        Task<object> SetOption(FeatureType featureType, string propertName, object value, SettingsAccessType settingsMode);

        [OperationContract(IsOneWay = false)]
        Task<object> GetOptions(FeatureType featureType, SettingsAccessType settingsMode);

        [OperationContract(IsOneWay = false)]
        Task<object> GetHumanPresenceStatus(HumanPresenceStatusType presenceType);
    }
    public interface IRemoteSensingCallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the client to finish handling the
        /// notification.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnSuccess(object state);

        [OperationContract(IsOneWay = true)]
        void OnEvent(object ExtMonitorEvent);

        [OperationContract(IsOneWay = true)]
        void OnError(FeatureType featureType, object state);
    }
}

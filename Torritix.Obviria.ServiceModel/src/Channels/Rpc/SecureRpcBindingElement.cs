/*
 * Builds client request-channel factories for the RPC transport. BuildChannelFactory validates the
 * context and the channel type, then passes this element and the context to
 * SecureRpcRequestChannelFactory, and Clone goes through the copy constructor.
 */
namespace Torritix.Obviria.ServiceModel.Channels.Rpc;

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore;

/// <summary>
/// RPC transport element tagged with a capability name; it can build only request channels.
/// </summary>
public sealed class SecureRpcBindingElement : TransportBindingElement
{
    #region Properties
    public String CapabilityName { get; private set; }

    public override String Scheme => Rpc.URI_SCHEME;
    #endregion

    #region Constructor
    public SecureRpcBindingElement(String capabilityName)
    {
        CapabilityName = capabilityName;
    }

    /// <summary>
    /// Copies CapabilityName and the base transport settings to the clone.
    /// </summary>
    public SecureRpcBindingElement(SecureRpcBindingElement other)
        : base(other)
    {
        CapabilityName = other.CapabilityName;
    }
    #endregion

    #region BindingElement overrides
    public override BindingElement Clone()
        => new SecureRpcBindingElement(this);

    public override Boolean CanBuildChannelFactory<TChannel>(BindingContext context)
    {
        // An exact type match, so other shapes such as IOutputChannel or IRequestSessionChannel
        // get false.
        return typeof(TChannel) == typeof(IRequestChannel);
    }

    public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
    {
        if (context == null) { throw new ArgumentNullException(nameof(context)); }

        // A wrong TChannel fails here with ArgumentException instead of at the cast below.
        if (!CanBuildChannelFactory<TChannel>(context))
        {
            throw new ArgumentException("Unsupported channel type: " + typeof(TChannel).Name + ".");
        }
        // C# has no direct conversion from the concrete factory to IChannelFactory<TChannel>, so
        // the cast goes through object, and the check above makes it succeed.
        return (IChannelFactory<TChannel>) (object) new SecureRpcRequestChannelFactory(this, context);
    }
    #endregion;
}

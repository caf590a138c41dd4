/*
 * Configures the validated named-pipe transport and builds its channel factory. It uses the
 * net.pipe scheme, supports only IRequestChannel, and carries TransferMode, a trace switch and a
 * DevelopmentMode. The copy constructor gives Clone its own DevelopmentMode instance, while the
 * other settings are copied by value.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.ServiceModel.Description;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

public sealed class ValidatedNamedPipeTransportBindingElement : TransportBindingElement
{
    public override string Scheme => Uri.UriSchemeNetPipe;
    /// <summary>
    /// Defaults to Buffered, the zero value of TransferMode, when it is not set.
    /// </summary>
    public TransferMode TransferMode { get; set; }
    public Boolean IsTraceEnabled { get; set; }
    public DevelopmentMode DevelopmentMode { get; set; }

    public ValidatedNamedPipeTransportBindingElement(Boolean isTraceEnabled, DevelopmentMode developmentMode)
    {
        IsTraceEnabled = isTraceEnabled;
        DevelopmentMode = developmentMode;
    }

    public ValidatedNamedPipeTransportBindingElement(ValidatedNamedPipeTransportBindingElement other)
        : base(other)
    {
        TransferMode = other.TransferMode;
        IsTraceEnabled = other.IsTraceEnabled;
        DevelopmentMode = new DevelopmentMode(other.DevelopmentMode);
    }

    public override BindingElement Clone()
        => new ValidatedNamedPipeTransportBindingElement(this);

    /// <summary>
    /// Only the request-channel shape is supported; every other channel type returns false.
    /// </summary>
    public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        => typeof(TChannel) == typeof(IRequestChannel);

    public override IChannelFactory<TChannel>? BuildChannelFactory<TChannel>(BindingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        if (!CanBuildChannelFactory<TChannel>(context))
        {
            throw new ArgumentException(
                "Unsupported channel type: " + typeof(TChannel).FullName);
        }
        // The cast goes through object because the compiler cannot convert the factory straight to
        // IChannelFactory<TChannel> for an open TChannel. The check above ensures TChannel is
        // IRequestChannel.
        return (IChannelFactory<TChannel>) (object)
            new ValidatedNamedPipeChannelFactory(this, context);
    }
}

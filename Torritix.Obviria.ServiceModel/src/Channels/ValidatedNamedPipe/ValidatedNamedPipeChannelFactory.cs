/*
 * Creates request channels for the validated named-pipe transport. The constructor builds one
 * channel manager, and its buffer manager and encoder are shared by every channel this factory
 * creates. Each OnCreateChannel call makes a new, not yet connected NamedPipeClientStream, named
 * from a hash of the address path. Opening the factory only writes a trace line.
 */
using System;
using System.IO.Pipes;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

internal sealed class ValidatedNamedPipeChannelFactory : ChannelFactoryBase<IRequestChannel>
{
    private readonly ValidatedNamedPipeChannelManager _ChannelManager;

    public ValidatedNamedPipeTransportBindingElement BindingElement { get; }

    public ValidatedNamedPipeChannelFactory(
        ValidatedNamedPipeTransportBindingElement bindingElement,
        BindingContext bindingContext)
        : base(bindingContext.Binding)
    {
        _ChannelManager = new ValidatedNamedPipeChannelManager(bindingElement, bindingContext);
        BindingElement = bindingElement;
    }

    protected override void OnOpen(TimeSpan timeout)
    {
        System.Diagnostics.Trace.WriteLineIf(BindingElement.IsTraceEnabled,
            GetType().Name + " is opened");
    }

    /// <summary>
    /// Runs the synchronous OnOpen through TaskEx, so the async open does the same work as the sync
    /// open.
    /// </summary>
    protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback? callback, object? state)
        => TaskEx.Begin(_ => OnOpen(timeout), callback, state);

    protected override void OnEndOpen(IAsyncResult result)
        => TaskEx.End(result);

    protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via)
    {
        // The pipe name depends only on the path of address.Uri, so addresses that differ only in
        // host or port map to the same pipe. via is just passed on to the channel.
        var pipeName = _ChannelManager.GeneratePipeName(address.Uri);
        var pipeStream = new NamedPipeClientStream(pipeName);
        return new ValidatedNamedPipeRequestChannel(this, pipeStream, _ChannelManager.BufferManager,
            _ChannelManager.MessageEncoderFactory.Encoder, address, via, pipeName);
    }

}

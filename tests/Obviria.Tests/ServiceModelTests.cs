using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Torritix.Obviria.ServiceModel.Channels;
using Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;
using Xunit;

namespace Obviria.Tests
{
    public class ServiceModelTests
    {
        [Fact]
        public void MessageOfExactlyOneBlockEndsAfterFlush()
        {
            var payload = Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray();
            using var wire = new MemoryStream();
            using (var output = new OutputMessageStream(null, wire, true, 4096))
            {
                output.Write(payload, 0, payload.Length);
                output.Flush();
            }

            wire.Position = 0;
            using var input = new InputMessageStream(null, wire, true, 4096);
            using var received = new MemoryStream();
            input.CopyTo(received);
            Assert.Equal(payload, received.ToArray());
        }

        [Fact]
        public async Task StreamedReceiveSkipsARejectedMessageWhole()
        {
            var bindingElement = new ValidatedNamedPipeTransportBindingElement(false, null) { TransferMode = TransferMode.Streamed };
            var encoder = new TextMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;
            using var server = new AnonymousPipeServerStream(PipeDirection.Out);
            using var client = new AnonymousPipeClientStream(PipeDirection.In, server.ClientSafePipeHandle);
            var sender = new ValidatedNamedPipeChannel<AnonymousPipeServerStream>(bindingElement, server, BufferManager.CreateBufferManager(0, 0), encoder);
            var receiver = new ValidatedNamedPipeChannel<AnonymousPipeClientStream>(bindingElement, client, BufferManager.CreateBufferManager(0, 0), encoder);

            var body = Enumerable.Repeat(new string('x', 5000), 4).ToArray();
            var sending = Task.Run(() =>
            {
                foreach (var action in new[] { "urn:rejected", "urn:accepted" })
                {
                    sender.SendMessage(null, TransferDirection.Response,
                        Message.CreateMessage(encoder.MessageVersion, action, body), null, TimeSpan.FromSeconds(30));
                }
            });

            var result = receiver.ReceiveMessage(null, TransferDirection.Response, new Uri("net.pipe://localhost/test"),
                TimeSpan.FromSeconds(30), message => message.Headers.Action == "urn:accepted");
            await sending;

            Assert.True(result.IsSucceeded, result.Exception?.ToString());
            Assert.Equal(body, result.Value!.GetBody<string[]>());
        }
    }
}

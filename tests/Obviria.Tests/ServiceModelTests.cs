using System.IO;
using System.Linq;
using Torritix.Obviria.ServiceModel.Channels;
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
    }
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Security;
using Torritix.Obviria.FrameworkCore.Serialization;
using Xunit;

namespace Obviria.Tests
{
    [DataContract(Name = "Command")]
    public sealed class Command : SignableMessage
    {
        [DataMember]
        public int Value { get; set; }
    }

    public class FrameworkCoreTests
    {
        [Fact]
        public void SignedMessageIsAuthenticUntilChanged()
        {
            using var rsa = new RSACryptoServiceProvider(2048);
            var command = (Command)new Command { Value = 3 }.Sign(rsa);
            Assert.True(command.IsSigned);
            Assert.True(command.IsAuthentic(rsa));

            command.Value = 4;
            Assert.False(command.IsAuthentic(rsa));
        }

        [Fact]
        public void MessageSignedAgainIsAuthentic()
        {
            using var rsa = new RSACryptoServiceProvider(2048);
            var command = (Command)new Command { Value = 3 }.Sign(rsa);

            command.Value = 4;
            command.Sign(rsa);
            Assert.True(command.IsAuthentic(rsa));
        }

        [Fact]
        public void AggregatedStreamReadsAllPartsAgainAfterSeekToStart()
        {
            using var stream = new AggregatedStream();
            stream.Add(new MemoryStream(new byte[] { 1, 2 }));
            stream.Add(new MemoryStream(new byte[] { 3 }));
            var buffer = new byte[3];
            stream.ReadExactly(buffer, 0, 3);

            stream.Seek(0, SeekOrigin.Begin);
            buffer = new byte[3];
            Assert.Equal(3, stream.Read(buffer, 0, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
        }

        [Fact]
        public void ConsoleWriterKeepsLinesEndedByLineFeedOnly()
        {
            var writer = new ConsoleWriter();
            foreach (char c in "one\ntwo\n")
            {
                writer.Write(c);
            }

            Assert.Equal(new[] { "one", "two" }, writer.ToArray());
        }

        [Fact]
        public void BinaryReaderReadLineReturnsNullAtEndOfStream()
        {
            using var reader = new BinaryReader(new MemoryStream(Encoding.UTF8.GetBytes("first\nlast")));
            Assert.Equal("first", reader.ReadLine());
            Assert.Equal("last", reader.ReadLine());
            Assert.Null(reader.ReadLine());
        }

        [Fact]
        public void KmpStringSearchFindsEachRepeatedMatch()
        {
            var search = new KmpStringSearch("ab");
            Assert.Equal(new[] { false, true, false, true }, "abab".Select(search.IsMatch).ToArray());
        }

        [Fact]
        public void XTranslatorRoundTripsAnEnumValue()
        {
            XElement element = XTranslator.Serialize("Entry", "Day", DayOfWeek.Friday);
            Assert.Equal(DayOfWeek.Friday, XTranslator.Deserialize(element));
        }
    }
}

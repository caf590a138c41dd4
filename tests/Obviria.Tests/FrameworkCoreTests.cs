using System.Runtime.Serialization;
using System.Security.Cryptography;
using Torritix.Obviria.FrameworkCore.Security;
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
    }
}

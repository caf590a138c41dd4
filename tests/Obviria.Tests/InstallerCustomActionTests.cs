using Xunit;

namespace Obviria.Tests
{
    public class InstallerCustomActionTests
    {
        [Theory]
        [InlineData("factory=true.")]
        [InlineData("/installcertificate*")]
        [InlineData("a|b")]
        public void ArgumentWithInvalidCharacterExitsMinusOne(string argument)
            => Assert.Equal(-1, InstallerCustomAction.Program.Main(new[] { "factory=false", argument }));

        [Fact]
        public void NoRecognisedActionExitsZero()
            => Assert.Equal(0, InstallerCustomAction.Program.Main(new[] { "factory=false", "/unknown" }));

        [Fact]
        public void ActionIsMatchedIgnoringCaseAndItsResultIsTheExitCode()
            // The test host is not Authenticode-signed, so installing its signer certificate fails.
            => Assert.Equal(-1, InstallerCustomAction.Program.Main(new[] { "/INSTALLCERTIFICATE", "/unknown" }));
    }
}

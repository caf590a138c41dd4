using System;
using System.IO;
using Xunit;

namespace Obviria.Tests
{
    public class ModularDeploymentValidatorTests
    {
        private static (int, string) Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                return (ModularDeploymentValidator.Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void WithoutSignedAppConfigPrintsErrorAndExitsOne()
        {
            // No AppConfigModularSettings.cab stands beside the program here.
            var (exitCode, output) = Run("rmsymlink=false");
            Assert.Equal(1, exitCode);
            Assert.StartsWith("error=", output);
        }

        [Fact]
        public void RemoveSymlinkArgumentSkipsTheFeatureDecision()
        {
            var (exitCode, output) = Run("RMSYMLINK=True");
            Assert.Contains(exitCode, new[] { 0, 1 });
            Assert.Equal(string.Empty, output);
        }
    }
}

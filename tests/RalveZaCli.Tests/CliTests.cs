using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RalveZa.Cli;
using Xunit;

namespace RalveZaCli.Tests
{
    /// <summary>
    /// Runs the CLI's Main and gives back its exit code and what it printed.
    /// </summary>
    internal static class Cli
    {
        private static readonly object _Lock = new object();

        public static (int Code, string Output) Run(params string[] args)
        {
            lock (_Lock)
            {
                TextWriter console = Console.Out;
                var output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    int code = Program.Main(args);
                    // The agent the tests run in this process logs to the console too: its lines are not the CLI's.
                    return (code, string.Join(Environment.NewLine, output.ToString().Split(Environment.NewLine).Where(line => !Regex.IsMatch(line, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \["))));
                }
                finally
                {
                    Console.SetOut(console);
                }
            }
        }
    }

    public class CliTests
    {
        [Fact]
        public void VersionPrintsTheCliAssemblyAndItsVersion()
        {
            var (code, output) = Cli.Run("/version");

            Assert.Equal((int)ReturnCodes.Success, code);
            Assert.StartsWith("RalveZa.Cli " + typeof(ReturnCodes).Assembly.GetName().Version, output);
            Assert.Equal((int)ReturnCodes.Failure, Cli.Run("/version", "-x").Code);
        }

        [Fact]
        public void HelpPrintsTheUsageAndAnUnknownCommandFailsWithIt()
        {
            var (code, output) = Cli.Run("/help");
            Assert.Equal((int)ReturnCodes.Success, code);
            Assert.Contains("/configure [Options]", output);

            var (unknownCode, unknownOutput) = Cli.Run("/Get");
            Assert.Equal((int)ReturnCodes.Failure, unknownCode);
            Assert.StartsWith("Get" + Environment.NewLine, unknownOutput);
            Assert.Contains("Usage:", unknownOutput);
        }

        [Fact]
        public void ALeadingDotArgumentIsRejectedAsSyntax()
        {
            var (code, output) = Cli.Run(".x", "/version");

            Assert.Equal((int)ReturnCodes.Failure, code);
            Assert.Contains("not started with '/'", output);
        }
    }
}

/*
 * Entry point of a command-line custom action that runs one of two fixed actions and returns 0 or
 * -1 as its exit code. Main rejects any argument containing a wildcard, angle bracket, pipe or
 * dot. It reads an optional factory=true switch to choose the log folder and configures logging.
 * It then runs the first recognized switch and ignores the rest. Unrecognized or absent switches
 * exit with 0.
 */
using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace InstallerCustomAction
{
    internal sealed class Program
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));

        static readonly char[] INVALID_CHARACTERS = new char[]
        {
            '*',
            '?',
            '<',
            '>',
            '|',
            '.'
        };

        private static bool ShouldLogInWorkingDirectory(string[] args)
        {
            foreach (string argument in args)
            {
                // Only arguments with exactly one "=" are considered; e.g. "factory=TRUE" splits
                // into ["factory", "TRUE"] and returns true.
                string[] strArray = argument.Split('=');
                if (strArray.Length == 2)
                {
                    if (string.Compare(strArray[0], "factory", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The first factory key decides, so "factory=yes" returns false without
                        // looking further.
                        return string.Compare(strArray[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }
            }
            return false;
        }

        private static string[] ValidateArguments(string[] args)
        {
            List<string> lResult = new List<string>();
            foreach (string argument in args)
            {
                if (argument.IndexOfAny(INVALID_CHARACTERS) >= 0)
                {
                    // One bad argument fails the whole run, because Main catches this and exits
                    // with -1.
                    throw new ArgumentException($"Invalid character in argument: {argument}");
                }
                lResult.Add(argument);
            }

            return lResult.ToArray();
        }

        public static int Main(string[] args)
        {
            try
            {
                var arguments = ValidateArguments(args);
                Log.SetLogPathName(ShouldLogInWorkingDirectory(arguments));
                Log.Configure<Program>();

                _Logger.Info($"Arguments: {string.Join(" ", arguments)}");

                foreach (string argument in arguments)
                {
                    switch (argument.ToLower())
                    {
                        case "/installcertificate":
                            // The certificate is taken from this executable's own signature.
                            return Certificate.InstallCertFromBinary(Assembly.GetExecutingAssembly().Location) ? 0 : -1;

                        case "/removeralvezaappx":
                            return Appx.RemoveAppx("TorritixInc.RalveZa") ? 0 : -1;

                        default:
                            continue;
                    }
                }

                _Logger.Info("No supported action.");
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions go to Trace rather than the logger, which also covers failures raised
                // before Configure, such as argument validation.
                Trace.WriteLine(ex.Message);
                return -1;
            }
        }
    }
}

/*
 * Wraps a native DLL that turns battery table diffs into an integer cluster id, in two algorithm
 * versions, after the install folder is set. The static constructor references the DLL through
 * UnmanagedDllReference before any P/Invoke runs. An AuthenticationException there is logged and
 * rethrown, which makes the type unusable for the rest of the process.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Obviria.Verification;

namespace RalveZa.Plugin.BatteryExtender
{
    [ExcludeFromCodeCoverage]
    public class Library : ILibrary
    {
        /// <summary>
        /// The logger is keyed to BatteryExtenderController, so messages appear under the
        /// controller's logger name.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BatteryExtenderController));
        private const string BATTERY_EXTENDER_DLL_PATH = @"Plugins\Bootstrap\BatteryExtenderPlugin.GetClusterId.dll";

        /// <summary>
        /// Strings are marshalled as ANSI with the stdcall convention, and the entry point names
        /// must match the DLL's exports.
        /// </summary>
        [DllImport(BATTERY_EXTENDER_DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "getClusterId")]
        private static extern int getClusterId(string[] tableDiffs, int tableDiffsize);

        [DllImport(BATTERY_EXTENDER_DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "getClusterIdV2")]
        private static extern int getClusterIdV2(string[] tableDiffs, int tableDiffsize);

        [DllImport(BATTERY_EXTENDER_DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "setInstallPath")]
        private static extern void setInstallPath(string path);

        /// <summary>
        /// Runs once before first use. A rethrown exception surfaces as TypeInitializationException
        /// on this and every later access to Library.
        /// </summary>
        static Library()
        {
            try
            {
                using (new UnmanagedDllReference(BATTERY_EXTENDER_DLL_PATH))
                {
                }
            }
            catch (AuthenticationException ex)
            {
                _Logger.Fatal("Library Unexpected Error.", ex);
                throw;
            }
        }

        public int calculateClusterId(string[] tableDiffs, int tableDiffsize)
        {
            return getClusterId(tableDiffs, tableDiffsize);
        }

        public int calculateClusterIdV2(string[] tableDiffs, int tableDiffsize)
        {
            return getClusterIdV2(tableDiffs, tableDiffsize);
        }

        public void setInstallFolder(string path)
        {
            setInstallPath(path);
        }
    }
}

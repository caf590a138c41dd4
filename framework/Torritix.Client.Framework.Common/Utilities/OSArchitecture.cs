using System.Runtime.InteropServices;

namespace Torritix.Client.Framework.Common.Utilities
{
    /// <summary>
    /// The processor architecture of the running operating system.
    /// </summary>
    public static class OSArchitecture
    {
        public static Architecture GetOSArchitecture() => RuntimeInformation.OSArchitecture;
    }
}

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Root of values shared between processes as files in a fixed folder under the temp path.
    /// </summary>
    public class SystemGlobalVariable
    {
        protected const String FOLDER = "F63F0B90-6FD6-49DA-BEF2-1ABB04DE1C23";

        public static void Clear()
        {
            // Retries every 50 ms while any file is still locked, so this can block indefinitely.
            while (true)
            {
                try
                {
                    var strGlobalsPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), FOLDER);
                    if (Directory.Exists(strGlobalsPath))
                        Directory.Delete(strGlobalsPath, true);
                    break;
                }
                catch (IOException)
                {
                    // This exceptions cannot be processed correctly somewhere above in call stack
                    // Process this exception here (terminate application by getting into deadlock :))
                    Thread.Sleep(50);
                }
            }
        }
    }
}

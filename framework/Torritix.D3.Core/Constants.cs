using System;
using System.IO;

namespace Torritix.D3.Core.Constants
{
    public static class File
    {
        /// <summary>The D3 data folder (%ProgramData%\Torritix\D3).</summary>
        public static string D3Path { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "D3");
    }
}

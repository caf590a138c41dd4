using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace BELVEDOR.NET.Common
{
    /// <summary>
    /// Opens an application through a protocol URI (e.g. the thick client's, with the page to show) by handing the
    /// URI to the shell, which starts the application registered for the protocol.
    /// </summary>
    public class ProtocolLaunchBuilder
    {
        public Task LaunchApplicationAsync(string protocolUri)
        {
            if (string.IsNullOrWhiteSpace(protocolUri))
            {
                throw new ArgumentNullException(nameof(protocolUri));
            }

            return Task.Run(() => Process.Start(new ProcessStartInfo(protocolUri) { UseShellExecute = true })?.Dispose());
        }
    }
}

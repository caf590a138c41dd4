namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>
/// A proxy the user set for transmissions.
/// </summary>
public class NetworkProxySettings
{
    public string Host { get; set; }

    public int Port { get; set; }

    public string Username { get; set; }

    public System.Security.SecureString Password { get; set; }

    public string Domain { get; set; }
}

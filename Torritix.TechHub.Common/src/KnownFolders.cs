/*
 * Builds fixed folder paths from the machine-wide common application data folder. Each path is
 * worked out once, when the class is first used.
 */
namespace Torritix.TechHub.Common;

/// <summary>
/// All paths sit under the machine-wide common application data folder, for example
/// C:\ProgramData\Torritix\DTP\Logs on Windows.
/// </summary>
public static class KnownFolders
{
    /// <summary>
    /// Every other path is built from this root, so changing it moves all of them.
    /// </summary>
    public static readonly string CommonTorritixData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix");
    public static readonly string TorritixTechHubPlatform = Path.Combine(CommonTorritixData, "DTP");
    public static readonly string Logs = Path.Combine(TorritixTechHubPlatform, "Logs");
    public static readonly string Clients = Path.Combine(TorritixTechHubPlatform, "Clients");
    public static readonly string Database = Path.Combine(TorritixTechHubPlatform, "DB");
    /// <summary>
    /// SecureStore sits inside the DB folder, not directly under the platform folder.
    /// </summary>
    public static readonly string SecureStore = Path.Combine(Database, "SecureStore");
    public static readonly string Astra = Path.Combine(TorritixTechHubPlatform, "Astra");
    public static readonly string SecureTemp = Path.Combine(TorritixTechHubPlatform, "Temp");
}

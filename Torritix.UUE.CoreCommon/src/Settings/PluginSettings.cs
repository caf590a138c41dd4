/*
 * Holds the plugin name constant and a static helper that obtains a client for a contract type
 * from the client settings layer. GetClient converts four service-state exceptions (not installed,
 * disabled, not activated, and subagent not activated) into ServiceUnavailableException and keeps
 * the original as the inner exception. Any other exception propagates unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.UUE.CoreCommon.Exceptions;
using IClientSettings = Torritix.UUE.CoreInterfaces.Settings.ClientSettings;

namespace Torritix.UUE.CoreCommon.Settings;

/// <summary>
/// Class that contains plugin constants.
/// </summary>
[ExcludeFromCodeCoverage]
public class PluginSettings
{
    /// <summary>
    /// Plugin name.
    /// </summary>
    public const string Name = "BELVEDOR";

    /// <summary>
    /// Returns a client bridge for the Element.
    /// </summary>
    public static T GetClient<T>(CommandRouterId commandRouterId) where T : IContract
    {
        try
        {
            return IClientSettings.GetClient<T>(commandRouterId);
        }
        catch (ServiceNotInstalledException ex)
        {
            throw new ServiceUnavailableException("BELVEDOR Service is not installed.", ex);
        }
        catch (ServiceDisabledException ex)
        {
            throw new ServiceUnavailableException("BELVEDOR Service is disabled.", ex);
        }
        catch (ServiceNotActivatedException ex)
        {
            throw new ServiceUnavailableException("BELVEDOR Service is not activated.", ex);
        }
        catch (SubAgentNotActivatedException ex)
        {
            // This message names the subagent rather than the BELVEDOR service.
            throw new ServiceUnavailableException("SubAgent Service is not activated.", ex);
        }
    }
}

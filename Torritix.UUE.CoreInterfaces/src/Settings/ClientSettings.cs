/*
 * Builds typed contract clients. GetClient creates a new CommandRouterClient for the given router
 * id on each call and asks it for a T proxy, identified by the client name "BELVEDOR" and version
 * 1.1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Link;

namespace Torritix.UUE.CoreInterfaces.Settings;

[ExcludeFromCodeCoverage]
public class ClientSettings
{
    public const string Name = "BELVEDOR";
    public static T GetClient<T>(CommandRouterId commandRouterId) where T : IContract
    {
        return new CommandRouterClient(commandRouterId).Create<T>(new ClientInfo(ClientSettings.Name, new Version(1, 1)));
    }
}

namespace Torritix.TechHub.Commodity;

using System.Threading;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

using Client.Framework.Interfaces;

/// <summary>
/// Entry point for getting typed commodity proxies for a single item or for every item.
/// </summary>
public interface ICommodityClientSdk : IBaseClientSdk<IClientRequestHandler>
{
    /// <summary> Get the Commodity instance for this item. </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="item"> The Id of the item representing a commodity. </param>
    /// <param name="ct"> The cancellation token to stop of working. </param>
    /// <returns>A Commodity if one's available. null otherwise.</returns>
    public Task<T> GetCommodityAsync<T>(ItemId item,
        CancellationToken ct) where T : class, ICommodity;

    /// <summary>Iterate over all the Commodity classes in the system.</summary>
    /// <typeparam name="T"> A Commodity type.</typeparam>
    /// <param name="ct">cancellation token.</param>
    /// <returns> All the Commodities.</returns>
    public Task<IEnumerable<T>> GetCommodityAsync<T>(CancellationToken ct) where T : class, ICommodity;
}

/// <summary> This class gives access to the Commodity Interfaces.</summary>
[DtpPlugin(Id, Name, Description)]
[PluginRequires(Id = "{b958ae4e-12bd-4135-afe3-6c4843a093c7}", Version = "3.0.5.8077", AllowDynamicResolving = true)]
[DtpPublisherAttribute]
[DependencyKnownTypes(typeof(IClientRequestHandler))]
[Obsolete("Please use the ICommodityClientSdk interface instead of the CommodityClientSdk class")]
public sealed class CommodityClientSdk : BaseClientSdk<IClientRequestHandler>, ICommodityClientSdk
{
  public CommodityClientSdk(IAgent agent) : base( agent, LogId )
  {
  }

    public async Task<T> GetCommodityAsync<T>(ItemId item,
    CancellationToken cancellationToken)
    where T : class, ICommodity
    {
    // Linked to the SDK's own source, so either the caller or the SDK can cancel the request.
    var cts = _cts.LinkToken( cancellationToken );
    var ct = cts.Token;

    await base.EnsureReadinessAsync( ct );

    // The linked token is captured in the proxy, so its source stays alive after this method
    // returns.
    return CommodityClientProxy<T>.Wrap( Log, RequestHandler, item, ClientAppId, ct );
  }

    public async Task<IEnumerable<T>> GetCommodityAsync<T>(CancellationToken cancellationToken)
    where T : class, ICommodity
    {
    var cts = _cts.LinkToken( cancellationToken );
    var ct = cts.Token;

    await base.EnsureReadinessAsync( ct );

    // Asks for the items of T's commodity interface, if the service lists it, and flattens the
    // results. The proxies are created once before this method returns.
    return (await Task.WhenAll( (await GetCommodityInterfaceIdsAsync( ct ))
      .Where( c => c == CommodityClientProxy<T>.RetrieveCommodityId( typeof( T ) ).InterfaceId )
      .Select( async c => await RequestHandler.GetItemsAsync( ClientAppId, c, ct ) )))
      .SelectMany( item => item )
      .Select( item => CommodityClientProxy<T>.Wrap( Log, RequestHandler, item, ClientAppId, ct ) ).ToList()!;
  }

  private async Task<IEnumerable<CommodityInterfaceId>> GetCommodityInterfaceIdsAsync(CancellationToken ct) =>
    await RequestHandler.GetCommodityInterfacesAsync( ClientAppId, ct );

  private readonly CancellationTokenSource _cts = new();
  private          const        string Id          = "{bbfe4df2-0231-47a6-afa1-c18603eac5aa}";
  private const string Name = "DTP Commodity Client SDK";
  private const string LogId = "CMCL_SDK";
  private const string Description = "DTP Commodity Client Software Development Kit";
}  

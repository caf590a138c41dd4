/*
 * Turns calls on a commodity interface T into requests to a remote service for one item. The
 * constructor reflects over T once and maps each get_, set_, add_ and remove_ accessor to a
 * CommodityMember. Wrap then creates the proxy and fills in the log, request handler, item, client
 * app and interface ids that every request carries. Invoke looks up the called accessor and
 * forwards it as a property read or write, or as an event subscribe or unsubscribe. Event
 * subscriptions are kept in a dictionary keyed by the service's subscription id, so a later remove
 * can find them.
 */
namespace Torritix.TechHub.Commodity;

using System.Collections.Generic;
using System.Reflection;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Newtonsoft.Json.Linq;

internal class CommodityClientProxy<T> : DispatchProxy,
  ICommodityMemberSupport where T : class, ICommodity
{
  /// <summary>
  /// Accessor prefixes the proxy can forward; the constructor rejects methods of T whose names
  /// start with none of these.
  /// </summary>
  private readonly IEnumerable<string> SupportedMethodPrefix = ["get_", "set_", "add_", "remove_"];
  /// <summary>
  /// Filled in the constructor and keyed by accessor name, such as "get_Temperature"; because of
  /// TryAdd, an overloaded name keeps only its first entry.
  /// </summary>
  private readonly Dictionary<string, CommodityMember> MethodNameToCommodityMember = new();
  /// <summary>
  /// One-slot semaphore that allows a single writer at a time into _observers.
  /// </summary>
  private readonly SemaphoreSlim _observersAccess = new(1, 1);
  /// <summary>
  /// Maps each subscription id returned by the service to the event name, observer and caller's
  /// handler, so a remove can find what to unsubscribe.
  /// </summary>
  private readonly Dictionary<CommodityEventSubscriptionId, (string, CommodityObserver, Delegate)> _observers = new();
  /// <summary>
  /// Used only to build error messages.
  /// </summary>
  private readonly string                                                               InterfaceName = typeof(T).Name;
  private          DebugEx                                                              DebugEx;
  /// <summary>
  /// The properties below are assigned by Wrap right after the proxy is created, since
  /// DispatchProxy.Create only runs the parameterless constructor.
  /// </summary>
  private          IDtpLog                                                              Log { get; set; }
  private          ItemId                                                               ItemId { get; set; }
  private          IClientRequestHandler                                                RequestHandler { get; set; }
  private          ClientAppId                                                          ClientAppId { get; set; }
  private          CommodityInterfaceId                                                 CommodityInterfaceId { get; set; }
  /// <summary>
  /// Passed to every service request this proxy makes.
  /// </summary>
  private          CancellationToken                                                    CancellationToken { get; set; }

  /// <summary>Determine all the members information of this Commodity Interface.</summary>
  public CommodityClientProxy()
  {
    var interfaceType = typeof(T);

    // Plain ICommodity has no accessors to map, so its proxy keeps an empty table and answers only
    // the cases in InvokeIfSpecialCase.
    if (interfaceType == typeof(ICommodity))
    {
      return;
    }

    GetAndSetMembersToInterface(interfaceType);
    return;

    void GetAndSetMembersToInterface(Type interfaceType)
    {
      // Property and event entries are skipped because their get_, set_, add_ and remove_
      // accessors also appear here as methods and are mapped instead.
      var members = interfaceType.GetMembers();

      foreach (var memberInfo in members)
      {
        switch (memberInfo.MemberType)
        {
          case MemberTypes.Event:
            continue;
          case MemberTypes.Property:
            continue;
          case MemberTypes.Method
            when SupportedMethodPrefix.Any(p => memberInfo.Name.StartsWith(p)):
            MethodNameToCommodityMember.TryAdd(memberInfo.Name, CreateCommodityMember(interfaceType, memberInfo));
            continue;
        }

        // Reached by any member that is not an event, a property or a prefixed method, such as a
        // plain method, so an unsupported interface fails when the proxy is created.
        throw new NotSupportedException($"The {memberInfo.MemberType} from {interfaceType.Name}.{memberInfo.Name}  is not supported.");
      }
    }

    // Takes the text before the first underscore, so "remove_Changed" gives "remove" and thus
    // MemberKind.Remove; it is only called for names with a supported prefix, so an underscore is
    // present.
    MemberKind GetMemberKind(MemberInfo memberInfo) =>
      memberInfo.Name.Substring(0, memberInfo.Name.IndexOf('_')) switch
      {
        "get"    => MemberKind.Get,
        "set"    => MemberKind.Set,
        "add"    => MemberKind.Add,
        "remove" => MemberKind.Remove,
        _        => throw new NotSupportedException()
      };

    string GetMemberName(MemberInfo memberInfo)
    {
      var delimiterIndex = memberInfo.Name.IndexOf('_');
      // Strips the prefix, so "set_Mode" gives "Mode"; a name with no underscore, or one ending in
      // it, is returned whole.
      return delimiterIndex <= 0 || delimiterIndex == memberInfo.Name.Length - 1
        ? memberInfo.Name
        : memberInfo.Name[(delimiterIndex + 1)..];
    }

    Type GetArgumentOrReturnType(MethodInfo mi)
    {
      var methodName = mi.Name;

      // A getter's value type is its return type; every other accessor takes it from its single
      // parameter.
      if (methodName.StartsWith("get_"))
      {
        return mi.ReturnType;
      }

      var parameters = mi.GetParameters();

      // Setters and event accessors must take exactly one parameter, so an indexer setter, which
      // has two or more, fails here.
      if (parameters?.Length != 1)
      {
        throw new NotSupportedException();
      }

      var parameterType = parameters[0].ParameterType;

      // Event accessors must take EventHandler<TArgs> with TArgs an EventArgs type; the stored
      // type is the handler type, whose argument InvokeAdd later reads to convert event args.
      if (methodName.StartsWith("add_") || methodName.StartsWith("remove_"))
      {
        if (parameterType.GetGenericTypeDefinition() != typeof(EventHandler<>))
        {
          throw new NotSupportedException("The generic type of the event handler must be EventHandler.");
        }

        if (!parameterType.GetGenericArguments().First().IsAssignableTo(typeof(EventArgs)))
        {
          throw new NotSupportedException("The EventHandler<T> generic argument type must be assignable to EventArgs.");
        }
      }

      return parameterType;
    }

    // For "get_Temperature" returning double this gives Name "Temperature", Kind Get and value
    // type double.
    CommodityMember CreateCommodityMember(Type interfaceType, MemberInfo memberInfo) =>
      new(GetMemberName(memberInfo), GetMemberKind(memberInfo), interfaceType, GetArgumentOrReturnType((MethodInfo)memberInfo));
  }

  /// <summary>
  /// Reads the CommodityInterfaceAttribute on the interface type, whose InterfaceId identifies the
  /// interface in every request; throws DtpException when the attribute is absent.
  /// </summary>
  internal static CommodityInterfaceAttribute RetrieveCommodityId(Type type)
  {
    var requiredAttribute = type.GetCustomAttribute(typeof(CommodityInterfaceAttribute)) as CommodityInterfaceAttribute;

    if (requiredAttribute is null)
    {
      throw new DtpException($"{type} must be decorated with {nameof(CommodityInterfaceAttribute)}");
    }

    return requiredAttribute;
  }

  public static T? Wrap(
    IDtpLog             log,
    IClientRequestHandler  requestHandler,
    ItemId              itemId,
    ClientAppId         clientAppId,
    CancellationToken   ct)
  {
    // An item id that stands for all items is refused, since each proxy targets one item.
    if (itemId.IsAll)
    {
      throw new ArgumentException("A Commodity Interface is for a specific item, not all of them.");
    }

    // Create runs the reflecting constructor, so an unsupported T throws here, before the
    // attribute check below.
    var proxy = DispatchProxy.Create<T, CommodityClientProxy<T>>() as CommodityClientProxy<T>;

    proxy!.Log                 = log;
    proxy.DebugEx              = new DebugEx();
    proxy.RequestHandler           = requestHandler;
    proxy.ClientAppId     = clientAppId;
    proxy.ItemId               = itemId;
    proxy.CommodityInterfaceId = RetrieveCommodityId(typeof(T)).InterfaceId;
    proxy.CancellationToken    = ct;
    return proxy as T;
  }

  /// <summary>
  /// Same as the overload above, with no cancellation.
  /// </summary>
  public static T? Wrap(
    IDtpLog             log,
    IClientRequestHandler  requestHandler,
    ItemId              itemId,
    ClientAppId         clientAppId) =>
    Wrap(log, requestHandler, itemId, clientAppId, CancellationToken.None);

  protected override object? Invoke(MethodInfo methodInfo, object?[]? args)
  {
    ArgumentNullException.ThrowIfNull(methodInfo, nameof(methodInfo));

    var methodName = methodInfo.Name;

    // ItemId and CommodityInterfaceId are answered from local state without a request; a null
    // result means the call is not one of these cases.
    if (InvokeIfSpecialCase(methodName) is { } result)
    {
      return result;
    }

    // Names the constructor did not map fail here, outside the try, so they surface as
    // NotSupportedException rather than DtpException.
    if (!MethodNameToCommodityMember.TryGetValue(methodName, out var member))
    {
      throw new NotSupportedException($"Member {methodName} is not supported.");
    }

    try
    {
      switch (member.Kind)
      {
        case MemberKind.Get:
          // The service value comes back untyped and is converted to the getter's declared return
          // type.
          return ConvertValue(member.ParameterOrReturnType, InvokeGetter(member, args));
        case MemberKind.Set:
          InvokeSetter(member, args);
          return null;
        case MemberKind.Add:
          InvokeAdd(member, args);
          return null;
        case MemberKind.Remove:
          InvokeRemove(member, args);
          return null;
        default:
          throw new NotSupportedException($"Unknown {member.Kind} member kind value.");
      }
    }
    catch (Exception ex)
    {
      // Any failure inside the operation, including a DtpException from InvokeRemove, is logged
      // and replaced by a DtpException that names only the member, for example "Mode operation
      // failed".
      var message = member.Name + " operation failed";
      this.Log.Error(message).Debug(ex);
      throw new DtpException(message);
    }
  }

  /// <summary>
  /// Asks the service whether the named property can be read for this item and interface.
  /// </summary>
  public async Task<bool> IsPropertySupportedAsync(string name) =>
    await this.RequestHandler.IsOperationSupportedAsync(this.ClientAppId,
      this.CommodityInterfaceId,
      this.ItemId,
      CommodityOperation.GetProperty,
      name,
      this.CancellationToken);

  /// <summary>
  /// Asks whether the named event can be subscribed to, using the AddEvent operation.
  /// </summary>
  public async Task<bool> IsEventSupportedAsync(string @event) =>
    await this.RequestHandler.IsOperationSupportedAsync(this.ClientAppId,
      this.CommodityInterfaceId,
      this.ItemId,
      CommodityOperation.AddEvent,
      @event,
      this.CancellationToken);

  /// <summary>
    /// Converts the value to the type of the parameter.
    /// </summary>
    /// <param name="parameterType"> The type of the parameter. </param>
    /// <param name="value"> The input value. </param>
    /// <returns> The converted value. </returns>
    /// <exception cref="InvalidCastException"></exception>
    internal static object? ConvertValue(Type parameterType, object? value)
    {
      // A null value stays null for every target type, so no conversion is attempted.
      if (value is null)
      {
        return null;
      }

      // For a nullable target such as int?, the conversion targets the underlying int instead.
      Type? nullableType = Nullable.GetUnderlyingType(parameterType);

      if (nullableType is not null)
      {
        return ConvertValue(nullableType, value);
      }

      // Enums and TimeSpan are expected as strings: "Red" parses to that enum member and
      // "00:05:00" to five minutes, while a non-string value throws InvalidCastException.
      if (parameterType.IsEnum)
      {
        return Enum.Parse(parameterType, (string)value);
      }

      if (parameterType == typeof(TimeSpan))
      {
        return TimeSpan.Parse((string)value);
      }

    // Strings are checked before the IEnumerable branch, since string also implements IEnumerable
    // and would otherwise go through ToObject.
    if (parameterType == typeof(string))
     {
        return (string)value;
    }
    // For collection targets, this calls a parameterless generic ToObject on the value, such as
    // the one a Newtonsoft JToken has, with the target type; if the value has no such method, the
    // chain yields null.
    if (typeof(System.Collections.IEnumerable).IsAssignableFrom(parameterType))
     {
        return value.GetType()?.GetMethod("ToObject", Array.Empty<Type>())?.MakeGenericMethod(parameterType)?.Invoke(value, null);
     }
    // Objects sent as JSON are deserialized into the target type.
    if (value is JObject)
     {
        return (value as JObject)?.ToObject(parameterType);
     }
    // Everything else relies on IConvertible, so a long 5 becomes int 5; a value that is not
    // IConvertible throws InvalidCastException unless it already has the target type.
    return Convert.ChangeType(value, parameterType);
    }

  /// <summary> Methods that require special handling are processed here.
  /// </summary>
  private object? InvokeIfSpecialCase(string methodName) =>
    methodName switch
    {
      "get_ItemId"              => ItemId,
      "get_CommodityInterfaceId"         => CommodityInterfaceId,
      _                         => null
    };

    private object? InvokeGetter(CommodityMember member, object?[]? args)
    {
      // A getter takes no arguments; a null array also fails this check, because null compares
      // unequal to 0.
      if (args?.Length != 0)
    {
        throw new NotSupportedException(this.InterfaceName + "." + member.Name + " must be assigned a single value");
    }
    // Synchronize turns the asynchronous property request into the value the getter must return
    // synchronously.
    return
        this.RequestHandler.GetPropertyAsync(this.ClientAppId,
          this.CommodityInterfaceId,
          this.ItemId,
        member.Name,
          this.CancellationToken)
          .Synchronize();
  }

    private void InvokeSetter(CommodityMember member, object?[]? args)
  {
      // Exactly one argument, the new value, is required, and it is sent without conversion.
      if (args?.Length != 1)
    {
        throw new NotSupportedException(this.InterfaceName + "." + member.Name + " must be assigned a single value");
    }

    this.RequestHandler.SetPropertyAsync(this.ClientAppId,
          this.CommodityInterfaceId,
          this.ItemId,
        member.Name,
          args[0],
          this.CancellationToken)
        .Synchronize();
  }

    private void InvokeAdd(CommodityMember member, object?[]? args)
  {
      // Requires exactly one argument, the caller's handler.
      if (args?.Length != 1 || args == null)
    {
        throw new NotSupportedException($"{this.InterfaceName}.{member.Name} must be added a single valid delegate");
    }
      // The stored callback passes null as sender and converts the event args to the handler's
      // event args type before calling the user's delegate.
      var eventHandler = args[0] as Delegate;
      // The observer's sender is this proxy, but the wrapped callback ignores it.
      var observer = new CommodityObserver((ICommodity)this,
        member.Name,
        (sender, args) =>
        {
        eventHandler.SafeInvoke<object>(null, Convert.ChangeType(args, member.ParameterOrReturnType.GenericTypeArguments[0]));
        });

      // Subscribes first and stores afterwards, so the entry is recorded under the id the service
      // returned; if subscribing fails, nothing is stored.
      var id    = this.RequestHandler.SubscribeAsync(this.ClientAppId,
        this.CommodityInterfaceId,
        this.ItemId,
      member.Name,
        observer,
        this.CancellationToken)
        .Synchronize();

      // Holds the semaphore for the rest of the method while _observers is written.
      using var disposable = _observersAccess.DisposableWait();
      // TryAdd leaves an existing entry in place if the service repeats an id.
      _ = _observers.TryAdd(id,
      (member.Name,
        observer,
        eventHandler));
  }

    private void InvokeRemove(CommodityMember member, object?[]? args)
  {
      // Requires one non-null argument, the handler to remove.
      if (args?.Length != 1 || args[0] == null)
    {
        throw new NotSupportedException($"{this.InterfaceName}.{member.Name} must be removed a single value");
    }

    try
    {
        // Matches by event name and by the handler passed in, so that handler's subscription is
        // removed. First throws when there is none, and that is reported as DtpException.
        var key = _observers.First(o => o.Value.Item1 == member.Name && Equals(o.Value.Item3, args[0])).Key;
      
        // Unsubscribes before removing the entry, so if the service call fails the entry stays and
        // the remove can be tried again.
        this.RequestHandler.UnsubscribeAsync(this.ClientAppId,
          this.CommodityInterfaceId,
          this.ItemId,
          key,
          this.CancellationToken)
          .Synchronize();

      using var disposable = _observersAccess.DisposableWait();
      _ = _observers.Remove(key);
    }
    catch (Exception ex)
    {
        // Any failure here, including no matching subscription, becomes a DtpException that Invoke
        // then wraps again.
        var message = $"While unsubscribing to the {this.InterfaceName}.{member.Name} event";
        this.Log.Debug(ex, message);
        throw new DtpException(message);
    }
  }
}

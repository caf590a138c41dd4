/*
 * Routes a plugin's ICommoditySupport calls to its own methods, which are found by reflection
 * through the three nested attributes. The constructor scans the concrete type once and fills
 * three maps. Methods marked CommoditySupportAttribute go into a map keyed by interface id and
 * accessor-style name. ItemEnumeratorAttribute and OperationSupportCheckerAttribute methods each
 * give one entry per interface id. Each interface call looks up its wrapper, invokes it with a
 * token derived from the instance-wide cancellation source, and logs and rethrows any failure.
 * Subscription ids are remembered so an unsubscribe can find its route, and OnPluginStop cancels
 * pending work and disposes every wrapper.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Torritix.TechHub.Commodity;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using DotNext.Reflection;


namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// Reusable base class that implements those parts of ICommoditySupport that
    /// support the use of <see cref="CommoditySupportAttribute"/> to bind methods
    /// of a class to commodities and their operations.
    /// </summary>
    public abstract class BaseCommoditySupport : DebugExProperty, ICommoditySupport
    {
        /// <summary>
        /// Assigned before any scanning so that the registration passes below can log their errors
        /// and warnings through it.
        /// </summary>
        protected readonly IDtpLog _log;
        /// <summary>
        /// For error messages, non-semantic
        /// </summary>
        private readonly Type _actualType;
        /// <summary>
        /// Defines commodity interfaces supported by this instance.
        /// </summary>
        protected readonly Dictionary<CommodityInterfaceId, Type> SupportedInterfaces = [];
        /// <summary>
        /// Maps commodity interface operation for a member to its corresponding method.
        /// </summary>
        private readonly Dictionary<(CommodityInterfaceId interfaceId, string memberName), MethodWrapper> _methodMap = [];
        /// <summary>
        /// Maps commodities to their item enumerators. (Required). 
        /// </summary>
        private readonly Dictionary<CommodityInterfaceId, MethodWrapper> _enumeratorMap = [];
        /// <summary>
        /// Maps commodities to their operation support checker. Commodities not represented
        /// in the map cause <see cref="ICommoditySupport.IsOperationSupportedAsync"/> to throw.
        /// </summary> 
        private readonly Dictionary<CommodityInterfaceId, MethodWrapper> _itemSupportMap = [];
        /// <summary>
        /// Maps event registry IDs to their event subscription routing information (commodity interface and 
        /// custom event name). 
        /// </summary>
        private readonly Dictionary<CommodityEventSubscriptionId, (CommodityInterfaceId interfaceId, string eventName)> _currentSubscriptions = [];
        /// <summary>
        /// Used by the base class to cancel all running method calls when the plugin is stopped (see <see cref="OnPluginStop"/>).
        /// </summary>
        
        protected readonly CancellationTokenSource CancellationTokenSource = new();

        /// <summary>
        /// Builds all routing tables at construction time from the runtime type, so a subclass's
        /// attributed methods are found even though this runs in the base constructor. The
        /// interface pass must run first: it fills SupportedInterfaces, which GetInterfaceId
        /// consults in the later passes to skip the ICommodity check for interfaces already
        /// accepted. Registration problems are logged, not thrown, so a faulty method only leaves
        /// its operation unrouted.
        /// </summary>
        protected BaseCommoditySupport(string logId)
        {
            _actualType = GetType();
            _log = DtpLog.Create(logId);
            FindAndRegisterInterfaceMethods();

            FindAndRegisterCommodityEnumeratorMethods();

            FindAndRegisterItemCheckerMethods();

            // The early return separates the constructor's steps from the local functions declared
            // after it.
            return;
            //---------------------------------------------------------
            // Local methods
            //---------------------------------------------------------
            #region FindAndRegisterInterfaceMethods

            void FindAndRegisterInterfaceMethods()
            {
                // Chooses a signature check by operation. A property operation looks up the named
                // property on the interface; if there is none, the null dereference throws and the
                // loop's catch logs it before moving on. Any other operation value throws
                // InvalidOperationException, which is handled the same way.
                void ValidateMethodForCommodityOperation(Type interfaceType, CommoditySupportAttribute attr, MethodInfo methodInfo)
                {
                    var valid = attr.Operation switch
                    {
                        CommodityOperation.GetProperty => ValidateGetterMethod(methodInfo, interfaceType.GetProperty(attr.MemberName)),
                        CommodityOperation.SetProperty => ValidateSetterMethod(methodInfo, interfaceType.GetProperty(attr.MemberName)),
                        CommodityOperation.AddEvent => ValidateSubscribeMethod(methodInfo),
                        CommodityOperation.RemoveEvent => ValidateUnsubscribeMethod(methodInfo),
                        _ => throw new InvalidOperationException($"The {attr.Operation} operation is not supported")
                    };

                    if (!valid)
                    {
                        throw new DtpException($"Incorrect {methodInfo.Name} signature proposed to support " +
                            $"{attr.Operation} on Commodity Interface {interfaceType.Name} for attribute member {attr.MemberName}");
                    }
                }

                // A getter for a property of type int must return Task<int>, and its parameters
                // may be drawn from ItemId, int and CancellationToken.
                bool ValidateGetterMethod(MethodInfo mi, PropertyInfo pi) =>
                    AreTypesValid(mi, typeof(Task<>).MakeGenericType(pi.PropertyType), [typeof(ItemId), pi.PropertyType]);

                // A setter returns plain Task and takes the item, the new value of the property's
                // type and optionally a CancellationToken.
                bool ValidateSetterMethod(MethodInfo mi, PropertyInfo pi) =>
                    AreTypesValid(mi, typeof(Task), [typeof(ItemId), pi.PropertyType]);

                // A subscriber receives the item and an IObserver<EventArgs> and returns the id
                // that UnsubscribeAsync later needs.
                bool ValidateSubscribeMethod(MethodInfo mi) =>
                    AreTypesValid(mi, typeof(Task<CommodityEventSubscriptionId>), [typeof(ItemId), typeof(IObserver<EventArgs>)]);

                // An unsubscriber needs only the subscription id, because UnsubscribeAsync routes
                // by that id alone.
                bool ValidateUnsubscribeMethod(MethodInfo mi) =>
                    AreTypesValid(mi, typeof(Task), [typeof(CommodityEventSubscriptionId)]);

                // Requires an exact return type, then uses Except as a set difference: the method
                // passes when each of its parameter types appears in the allowed list plus
                // CancellationToken. Order, count and repetition are not checked, so for an int
                // setter both (ItemId, int, CancellationToken) and (int, ItemId) pass. This local
                // function is the one called above, not the static method of the same name further
                // down.
                bool AreTypesValid(MethodInfo mi, Type returnType, Type[] parameters) =>
                    mi.ReturnType == returnType &&
                    !mi.GetParameterTypes().Except(parameters.Append(typeof(CancellationToken))).Any();

                // Adds the interface to SupportedInterfaces before the map entry. If Add then
                // throws on a duplicate accessor name, the interface still counts as supported
                // while the second method is logged and dropped.
                void RegisterMethod(CommodityInterfaceId interfaceId,
                    Type interfaceType, CommoditySupportAttribute attr, MethodInfo methodInfo)
                {
                    SupportedInterfaces.TryAdd(interfaceId, interfaceType);
                    // For MemberName "Level" and GetProperty this gives "get_Level", the same key
                    // the dispatch methods build from the caller's member name.
                    var nameFromOperation = GetNameFromOperation(attr.MemberName, attr.Operation);

                    var m = new MethodWrapper(this, methodInfo, attr);
                    _methodMap.Add((interfaceId, nameFromOperation), m);
                }

                // Compares each supported interface's properties and events against the map and
                // collects every gap into a single warning. It expects one entry per readable
                // property, writable property, add accessor and remove accessor. GetProperties and
                // GetEvents on an interface type list only its own declared members, so members
                // inherited from base interfaces are not checked here.
                void LogMissingInterfaceMembers()
                {
                    // Holds missing property and event accessors alike, for example
                    // "IExample.set_Level".
                    var missingProperties = new List<string>();

                    foreach (var (interfaceId, interfaceType) in this.SupportedInterfaces)
                    {
                        // Check properties
                        var properties = interfaceType.GetProperties();
                     
                        foreach (var property in properties)
                        {
                            // Check getter
                            if (property.CanRead)
                            {
                                var getOp = GetNameFromOperation(property.Name, CommodityOperation.GetProperty);
                                // RegisterMethod always stores a new wrapper, so in practice only
                                // the TryGetValue miss adds an entry here.
                                if (!_methodMap.TryGetValue((interfaceId, getOp), out var getter) || getter == null)
                                {
                                    missingProperties.Add($"{interfaceType.Name}.{getOp}");
                                }
                            }

                            // Check setter
                            if (property.CanWrite)
                            {
                                var setOp = GetNameFromOperation(property.Name, CommodityOperation.SetProperty);
                                if (!_methodMap.TryGetValue((interfaceId, setOp), out var setter) || setter == null)
                                {
                                    missingProperties.Add($"{interfaceType.Name}.{setOp}");
                                }
                            }
                        }
                        // Check events
                        var events = interfaceType.GetEvents();
                        foreach (var eventInfo in events)
                        {
                            // Check subscribe method
                            if (eventInfo.AddMethod != null)
                            {
                                // Event keys use the add_ and remove_ prefixes of CLR event
                                // accessors, so an event Changed expects "add_Changed" and
                                // "remove_Changed".
                                var subscribeOp = GetNameFromOperation(eventInfo.Name, CommodityOperation.AddEvent);
                                if (!_methodMap.TryGetValue((interfaceId, subscribeOp), out var subscriber) || subscriber == null)
                                {
                                    missingProperties.Add($"{interfaceType.Name}.{subscribeOp}");
                                }
                            }

                            // Check unsubscribe method
                            if (eventInfo.RemoveMethod != null)
                            {
                                var unsubscribeOp = GetNameFromOperation(eventInfo.Name, CommodityOperation.RemoveEvent);
                                if (!_methodMap.TryGetValue((interfaceId, unsubscribeOp), out var unsubscriber) || unsubscriber == null)
                                {
                                    missingProperties.Add($"{interfaceType.Name}.{unsubscribeOp}");
                                }
                            }
                        }
                    }

                    // Log if any missing interface properties or events found
                    if (missingProperties.Any())
                    {
                        // Only a warning: the plugin still loads, and calls to the listed members
                        // later fail in the dispatch methods with MemberNotSupportedException.
                        _log.Warning($"The following Commodity Interface members will return " +
                            $"MemberNotSupportedException: {string.Join(", ", missingProperties)}");
                    }
                }

                // Each method carrying CommoditySupportAttribute is resolved, validated and
                // registered in that order, so an invalid method never reaches the map.
                foreach (var (method, attr) in _actualType.GetMethodsAndAttribute<CommoditySupportAttribute>())
                {
                    try
                    {
                        var interfaceT = attr.InterfaceType;
                        CommodityInterfaceId interfaceId = GetInterfaceId(interfaceT);

                        ValidateMethodForCommodityOperation(interfaceT, attr, method);

                        RegisterMethod(interfaceId, interfaceT, attr, method);
                    }
                    catch (Exception e)
                    {
                        // Errors are contained per method: a bad method is logged with the class
                        // name and the scan continues with the next one.
                        var info = $"{_actualType.Name}: Error building metadata and routing information: {e.Message}";

                        _log?.Error(info);
                    }
                }

                // Having no interface is only warned about here; GetCommodityInterfacesAsync is
                // where it becomes an exception.
                if (!this.SupportedInterfaces.Any())
                {
                    _log.Warning($"The commodity plugin {_actualType.Name} " +
                        $"must support at least one Commodity InterfaceId");
                }
                else
                {
                    LogMissingInterfaceMembers();
                }
            }

            #endregion

            #region FindAndRegisterCommodityEnumeratorMethods

            // Registers at most one items enumerator per interface id; GetItemsAsync throws for
            // any interface without one.
            void FindAndRegisterCommodityEnumeratorMethods()
            {
                void ValidateProposedMethod(CommodityInterfaceId interfaceId, MethodInfo method)
                {

                    // The first enumerator found for an interface wins. A later one throws here
                    // and is logged by the loop, and the earlier registration stays in place.
                    if (_enumeratorMap.ContainsKey(interfaceId))
                    {
                        throw new DtpException($"More than one enumerator method is defined for {interfaceId}");
                    }

                    if (!ValidateEnumeratorMethod(method))
                    {
                        throw new DtpException($"The enumerator method {method.Name} for {interfaceId} does not have the signature Task<IEnumerable<ItemId>> enumerator(CancellationToken ct)");

                    }

                }

                // Unlike the member check this one is strict. The return type must be exactly
                // Task<IEnumerable<ItemId>> and the only parameter a CancellationToken, so
                // Task<List<ItemId>> or an extra parameter is rejected.
                bool ValidateEnumeratorMethod(MethodInfo method)
                {
                    if (method.ReturnType !=
                        typeof(Task<IEnumerable<ItemId>>)) return false;

                    var p = method.GetParameters();

                    if (p.Length != 1) return false;

                    var paramType = p.ElementAt(0).ParameterType;

                    var c = paramType == typeof(CancellationToken);

                    return c;
                }

                // The enumerator's interface also goes through GetInterfaceId. It must carry
                // CommodityInterfaceAttribute and, unless the first pass already accepted it,
                // derive from ICommodity. This pass does not add the interface to
                // SupportedInterfaces.
                foreach (var (method, attr) in _actualType.GetMethodsAndAttribute<ItemEnumeratorAttribute>())
                {
                    try
                    {
                        var interfaceTypeXX = attr.InterfaceType;
                        var interfaceId = GetInterfaceId(interfaceTypeXX);

                        ValidateProposedMethod(interfaceId, method);

                        _enumeratorMap.Add(interfaceId, new MethodWrapper(this, method, attr));
                    }
                    catch (Exception e)
                    {
                        var info = $"{_actualType.Name}: Error building metadata and routing information: {e.Message}";

                        _log?.Error(info);
                    }
                }
            }

            #endregion

            #region FindAndRegisterItemCheckerMethods

            // Registers one operation support checker per interface id; without one,
            // IsOperationSupportedAsync throws for that interface.
            void FindAndRegisterItemCheckerMethods()
            {
                void ValidateProposedMethod(CommodityInterfaceId interfaceId, MethodInfo method)
                {
                    if (_itemSupportMap.ContainsKey(interfaceId))
                    {
                        throw new DtpException($"More than one item checker method is defined for the {interfaceId} Commodity");
                    }

                    if (!ValidateItemCheckerMethod(method))
                    {
                        throw new DtpException($"The enumerator method {method.Name} for the {interfaceId} Commodity has the wrong signature");
                    }
                }

                // Requires ValueTask<bool> and the exact parameter order (ItemId, string,
                // CommodityOperation, CancellationToken), which matches the argument array built
                // in IsOperationSupportedAsync.
                bool ValidateItemCheckerMethod(MethodInfo method)
                {
                    if (method.ReturnType != typeof(ValueTask<bool>)) return false;

                    var p = method.GetParameters();
                    if (p.Length != 4) return false;

                    var c = p.ElementAt(0).ParameterType == typeof(ItemId) &&
                            p.ElementAt(1).ParameterType == typeof(string) &&
                            p.ElementAt(2).ParameterType == typeof(CommodityOperation) &&
                            p.ElementAt(3).ParameterType == typeof(CancellationToken);


                    return c;
                }

                foreach (var (method, attr) in _actualType.GetMethodsAndAttribute<OperationSupportCheckerAttribute>())
                {
                    try
                    {
                        var interfaceType = attr.InterfaceType;
                        var interfaceId = GetInterfaceId(interfaceType);

                        ValidateProposedMethod(interfaceId, method);

                        // ValidateProposedMethod has already thrown for duplicates, so every
                        // TryAdd that reaches this point adds its entry.
                        _itemSupportMap.TryAdd(interfaceId, new MethodWrapper(this, method, attr));
                    }
                    catch (Exception e)
                    {
                        var info = $"{_actualType.Name}: Error building metadata and routing information: {e.Message}";

                        _log?.Error(info);

                    }
                }
            }

            #endregion
        }

       
        /// <summary>
        /// Throws rather than returning an empty sequence when the constructor registered no
        /// commodity methods. The returned Keys collection is a view over the dictionary, not a
        /// copy.
        /// </summary>
        async ValueTask<IEnumerable<CommodityInterfaceId>> ICommoditySupport.GetCommodityInterfacesAsync(CancellationToken c)
        {
            return SupportedInterfaces.Any() ?
                await new ValueTask<IEnumerable<CommodityInterfaceId>>(SupportedInterfaces.Keys) :
                throw new InvalidOperationException($"{GetType().Name} does not support any commodities");
        }

        /// <summary>
        /// Routes by interface id only. The item, member name and operation are passed unchanged to
        /// the registered checker, which gives the answer.
        /// </summary>
        async ValueTask<bool> ICommoditySupport.IsOperationSupportedAsync(CommodityInterfaceId interfaceId,
                                                               ItemId item, string member, CommodityOperation operation, CancellationToken cancellationToken)
        {
            // call the registered operation support checker or, failing that, throw.
            if (!_itemSupportMap.TryGetValue(interfaceId,  out var method))
            {
                 throw new DtpException($"No method available for provided Commodity Interface Id " +
                   $"'{interfaceId}' in {_actualType}.");
            }

            try
            {
                using CancellationTokenSource cts = CancellationTokenSource.LinkToken(cancellationToken);

                // The call's token is derived through LinkToken from the instance-wide source and
                // the caller's token, and the using disposes it when the call completes. The same
                // pattern is repeated in each dispatch method below.
                var ct = cts.Token;

                return await method.InvokeValueTaskAsync<bool>([item, member, operation, ct], ct);
            }
            catch (Exception e)
            {
                // The exception is logged at debug level and rethrown unchanged, so callers still
                // see the original exception type.
                _log.Error("Handling call to IsOperationSupportedAsync").Debug(e);
                throw;
            }
        }

        /// <summary>
        /// Uses the single enumerator registered for the interface; the token is its only argument,
        /// matching the signature enforced at registration.
        /// </summary>
        async Task<IEnumerable<ItemId>> ICommoditySupport.GetItemsAsync(CommodityInterfaceId interfaceId, CancellationToken cancellationToken)
        {
            if (!_enumeratorMap.TryGetValue(interfaceId, out var method))
            {
                throw new DtpException($"No items enumerator method available for provided Commodity Interface Id " +
                    $"'{interfaceId}' in {_actualType}.");
            }

            
            try
            {
                using CancellationTokenSource cts = CancellationTokenSource.LinkToken(cancellationToken);

                var ct = cts.Token;

                return await method.InvokeDynamicTaskAsync<IEnumerable<ItemId>>([ct], ct);
            }
            catch (Exception e)
            {
                _log.Error("Handling call to GetItemsAsync").Debug(e);
                throw;
            }
        }

        /// <summary>
        /// Maps the plain property name to its accessor key, for example "Level" to "get_Level",
        /// and throws MemberNotSupportedException when no getter was registered. That is the case
        /// LogMissingInterfaceMembers warned about. The result is returned as object? whatever the
        /// property type.
        /// </summary>
        async Task<object?> ICommoditySupport.GetPropertyAsync(CommodityInterfaceId interfaceId, ItemId item, string property,
                                                    CancellationToken cancellationToken)
        {
            if (!_methodMap.TryGetValue((interfaceId, GetNameFromOperation(property, CommodityOperation.GetProperty)), out var method))
            {
                throw new MemberNotSupportedException(property);
            }

            try
            {
                using CancellationTokenSource cts = CancellationTokenSource.LinkToken(cancellationToken);

                var ct = cts.Token;

                return await method.InvokeDynamicTaskAsync<object?>([item, ct], ct);
            }
            catch (Exception e)
            {
                _log.Error("Handling call to GetPropertyAsync").Debug(e);
                throw;
            }
        }

        /// <summary>
        /// Works like GetPropertyAsync but with the set_ key, and the incoming value is first
        /// converted to the type the setter declares.
        /// </summary>
        async Task ICommoditySupport.SetPropertyAsync(CommodityInterfaceId interfaceId, ItemId item, string property, object? value,
            CancellationToken cancellationToken)
        {
            if(!_methodMap.TryGetValue((interfaceId, GetNameFromOperation(property, CommodityOperation.SetProperty)), out var method))
            {
                throw new MemberNotSupportedException(property);
            }

            try
            {
                using CancellationTokenSource cts = CancellationTokenSource.LinkToken(cancellationToken);

                var ct = cts.Token;

                // some parameters arive from the listener host as string: convert where needed
                value = ConvertParameterIfRequired(method.MethodInfo.GetParameters()[1].ParameterType, value);

                // The argument array is [item, value, ct], so the value sits at index 1, the same
                // parameter position whose type the conversion above used.
                await method.InvokeTaskAsync([item, value, ct], ct);
            }
            catch (Exception e)
            {
                _log.Error("Handling call to SetPropertyAsync").Debug(e);
                throw;
            }
        }

        /// <summary>
        /// Routes through the add_ key and records the returned subscription id with its interface
        /// and event name. UnsubscribeAsync needs that record because it receives only the id when
        /// it must find the matching remove method.
        /// </summary>
        async Task<CommodityEventSubscriptionId> ICommoditySupport.SubscribeAsync(CommodityInterfaceId interfaceId, ItemId item,
                                                                       string eventName,
                                                                       IObserver<EventArgs> observer, CancellationToken cancellationToken)
        {
            if (!_methodMap.TryGetValue((interfaceId, GetNameFromOperation(eventName, CommodityOperation.AddEvent)), out var method))
            {
                throw new MemberNotSupportedException(eventName);
            }

            try
            {
                using CancellationTokenSource cts = CancellationTokenSource.LinkToken(cancellationToken);

                var ct = cts.Token;

                var res = await method.InvokeTaskAsync<CommodityEventSubscriptionId>([item, observer, ct], ct);

                // The id is recorded only after the subscriber succeeds. Dictionary.Add throws if
                // the same id is already recorded, and that exception is logged and rethrown like
                // any other.
                _currentSubscriptions.Add(res, (interfaceId, eventName) );
                return res;
            }
            catch (Exception e)
            {
                _log.Error("Handling call to SubscribeAsync").Debug(e);
                throw;
            }
        }

        /// <summary>
        /// The item argument is not consulted; routing uses the interface and event name saved by
        /// SubscribeAsync. An id never returned by SubscribeAsync, or one already unsubscribed,
        /// throws ArgumentException.
        /// </summary>
        async Task ICommoditySupport.UnsubscribeAsync(CommodityInterfaceId interfaceId, ItemId item,
            CommodityEventSubscriptionId subscriptionId, CancellationToken cancellationToken)
        {
            // The record is removed before the lookup and the call, so it is gone even if no
            // remove method exists or the call fails. A retry with the same id then throws
            // ArgumentException.
            if (!_currentSubscriptions.Remove(subscriptionId, out var interfaceMemberPair))
            {
                // The exception message is the parameter name itself, "subscriptionId".
                throw new ArgumentException(nameof(subscriptionId));
            }

            if (!_methodMap.TryGetValue((interfaceMemberPair.interfaceId,  
                GetNameFromOperation(interfaceMemberPair.eventName, CommodityOperation.RemoveEvent)), out var method))
            {
                throw new MemberNotSupportedException(interfaceMemberPair.eventName);
            }

            try
            {
                using CancellationTokenSource cts = CancellationTokenSource.LinkToken(cancellationToken);

                var ct = cts.Token;

                await method.InvokeTaskAsync([subscriptionId, ct], ct);
            }
            catch (Exception e)
            {
                _log.Error("Handling call to UnsubscribeAsync").Debug(e);
                throw;
            }
        }
        /// <summary>
        /// Override if necessary.
        /// </summary>
        protected virtual void OnPluginStart() { }

        /// <summary>
        /// Cancels the shared source before disposing it, because a disposed
        /// CancellationTokenSource throws ObjectDisposedException on Cancel. It then disposes every
        /// wrapper in all three maps. Entries in _currentSubscriptions are left as they are.
        /// </summary>
        protected virtual void OnPluginStop()
        {
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
            foreach (var (_, value) in _methodMap)
            {
                value.Dispose();
            }

            foreach (var (_, value) in _enumeratorMap)
            {
                value.Dispose();
            }

            foreach (var (_, value) in _itemSupportMap)
            {
                value.Dispose();
            }
        }

        /// <summary>
        /// Reads the interface id from the CommodityInterfaceAttribute on the interface type. A
        /// type without that attribute throws InvalidOperationException. A type that does not
        /// derive from ICommodity throws DtpException, unless its id is already in
        /// SupportedInterfaces. The registration passes' catch blocks log either exception.
        /// </summary>
        CommodityInterfaceId GetInterfaceId(Type interfaceType)
        {
            if (interfaceType.GetCustomAttribute<CommodityInterfaceAttribute>() is not { } commodityAttr)
            {
                throw new InvalidOperationException("Cannot support the " + interfaceType.Name +
                    $" Commodity Interface as it's lacking {nameof(CommodityInterfaceAttribute)}");
            }

            if (!SupportedInterfaces.ContainsKey(commodityAttr.InterfaceId) &&
                !interfaceType.IsAssignableTo(typeof(ICommodity)))
            {
                throw new DtpException("Cannot claim support for the " + interfaceType.Name +
                    $" Commodity Interface as it does not inherit from {nameof(ICommodity)}");
            }

            return commodityAttr.InterfaceId;
        }

        /// <summary>
        /// Converts a value that may arrive as a string to the declared parameter type. Null stays
        /// null, and a nullable type is unwrapped and retried, so int? becomes int. Enums and
        /// TimeSpan are parsed from strings, with "00:05:00" giving five minutes, and a non-string
        /// value there throws InvalidCastException at the cast. Anything else goes through
        /// Convert.ChangeType, so "42" for int gives 42.
        /// </summary>
        internal static object? ConvertParameterIfRequired(Type parameterType, object? value)
        {
            if (value is null) return null;
            if (Nullable.GetUnderlyingType(parameterType) is { } baseType)
        {
            return ConvertParameterIfRequired(baseType, value);
        }

            if (parameterType.IsEnum)
            {
                return Enum.Parse(parameterType, (string)value);
        }
            if (parameterType == typeof(TimeSpan)) { return TimeSpan.Parse((string)value); }
            // The string check has to come before the IEnumerable check, because string implements
            // IEnumerable and would otherwise be sent down the ToObject path.
            if (parameterType == typeof(string)) return (string)value;
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(parameterType))
            {
                // For collection types, looks up a public parameterless method named ToObject on
                // the value's runtime type, instantiates it with the parameter type and invokes
                // it. The value must offer such a generic method, or this line throws.
                return value.GetType().GetMethod("ToObject", []).MakeGenericMethod(parameterType).Invoke(value, null);
            }

            return Convert.ChangeType(value, parameterType);
            
        }

        /// <summary>
        /// Performs the same check as the local AreTypesValid in the constructor: an exact return
        /// type, and each parameter type must be one of the given types or CancellationToken,
        /// regardless of order or count.
        /// </summary>
        internal static bool AreTypesValid(MethodInfo mi, Type returnType, Type[] parameters) =>
            mi.ReturnType == returnType &&
            !mi.GetParameterTypes().Except(parameters.Append(typeof(CancellationToken))).Any();

        /// <summary>
        /// Builds the key under which _methodMap stores each operation, using CLR accessor naming,
        /// so "Level" with SetProperty becomes "set_Level". Any other operation value throws
        /// InvalidOperationException.
        /// </summary>
        private static string GetNameFromOperation(string baseName, CommodityOperation operation) =>
            operation switch
            {
                CommodityOperation.GetProperty => $"get_{baseName}",
                CommodityOperation.SetProperty => $"set_{baseName}",
                CommodityOperation.AddEvent => $"add_{baseName}",
                CommodityOperation.RemoveEvent => $"remove_{baseName}",
                _ => throw new InvalidOperationException($"Cannot get name for {operation} from {baseName}")
            };

        /// <summary>
        /// Marks a method that provides the concrete implementation of a commodity interface operation.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
        protected class CommoditySupportAttribute : Attribute, IConcurrencyControl
    {
            /// <summary>
            /// The commodity interface whose member the marked method implements; GetInterfaceId
            /// reads the interface id from this type.
            /// </summary>
            public Type InterfaceType { get; init; }
            public CommodityOperation Operation { get; init; }
            public string MemberName { get; init; }
            /// <summary>
            /// Passed along with the whole attribute to the method's MethodWrapper at registration.
            /// </summary>
            public bool AllowConcurrentCalls { get; init; }

            /// <summary>
            /// The methodName argument is stored as MemberName and is the plain property or event
            /// name, such as "Level", not an accessor name; GetNameFromOperation adds the prefix.
            /// With AllowMultiple = false, one method implements at most one operation.
            /// </summary>
            public CommoditySupportAttribute(Type interfaceType, CommodityOperation support, string methodName)
            {
                InterfaceType = interfaceType;
                Operation = support;
                MemberName = methodName;
            }
        }

        /// <summary>
        /// Marks a method that enumerates the items of a commodity interface.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
        protected class ItemEnumeratorAttribute : Attribute, IConcurrencyControl
        {
            /// <summary>
            /// Passed to GetInterfaceId, so it must carry CommodityInterfaceAttribute like any
            /// commodity interface.
            /// </summary>
            public Type InterfaceType { get; init; }
            /// <summary>
            /// Concurrent calls to method.
            /// </summary>
            public bool AllowConcurrentCalls { get; init; }

            public ItemEnumeratorAttribute(Type interfaceType)
            {
                InterfaceType = interfaceType;
            }
        }

        /// <summary>
        /// Marks a method that checks whether an operation is supported for an item of a commodity interface.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
        protected class OperationSupportCheckerAttribute : Attribute, IConcurrencyControl
        {
            /// <summary>
            /// Names the interface whose operations the checker answers for; registration allows
            /// one checker per interface.
            /// </summary>
            public Type InterfaceType { get; init; }
            /// <summary>
            /// Concurrent calls to method.
            /// </summary>
            public bool AllowConcurrentCalls { get; init; }

            public OperationSupportCheckerAttribute(Type interfaceType)
            {
                InterfaceType = interfaceType;
            }
        }
    }
}

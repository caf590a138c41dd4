using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.UserSession;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>
/// The collector base class.
/// </summary>
public abstract class BaseCollector : DebugExProperty, ICollector, IMetadataProducer<ICollectionDatatypeMetadata>
{
    /// <summary>
    /// Read once per process and shared by every collector, so all instances agree on whether this
    /// process runs in session zero.
    /// </summary>
    private static bool _inSessionZero = Helper.InSessionZero;

    /// <summary>
    /// This collector's logger.
    /// </summary>
    protected IDtpLog? _log;

    /// <summary>
    /// Class-level fallback; a UserSessionAttribute on a collection method takes precedence over
    /// this one when the datatype is registered.
    /// </summary>
    private UserSessionAttribute? _classUserSessionAttr;

    private bool _doNotRunStartAndStop;

    /// <summary>
    /// This provider's subscriber.
    /// </summary>
    private ISystemGlobalsSubscriber Subscriber { get; set; } = null!;

    /// <summary>
    /// Utils agency interface exposing main agent functionalities.
    /// </summary>
    protected readonly IAgent _agent = AgentInstance.Current;

    /// <summary>
    /// Keyed by DatatypeId and filled only during construction; each entry describes one collection
    /// method that passed validation.
    /// </summary>
    private readonly Dictionary<DatatypeId, DatatypeMisc> _datatypeMiscMap = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseCollector" /> class.
    /// The instance is meant to be used by the plugin.
    /// </summary>
    /// <param name="logId">The identifier of the software component, for DTP logging purposes.</param>
    protected BaseCollector(string logId)
    {
        // Reads the plugin attribute from the concrete runtime type, so the derived class must
        // carry it.
        var pluginAttribute = GetType().GetPluginAttribute();
        InitializeCollector(logId, pluginAttribute.GetId(), pluginAttribute.GetVersion());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseCollector" /> class.
    /// The instance is meant to be used by the plugin.
    /// </summary>
    /// <param name="logId">The identifier of the software component, for DTP logging purposes.</param>
    /// <param name="pluginGuid">The identifier of the plugin</param>
    /// <param name="pluginVersion">The version of the plugin</param>
    protected BaseCollector(string logId, Guid pluginGuid, Version pluginVersion)
    {
        InitializeCollector(logId, pluginGuid, pluginVersion);
    }

    private void InitializeCollector(string logId, Guid pluginGuid, Version pluginVersion)
    {
        _log = DtpLog.Create(logId);
        // Only the first UserSessionAttribute found on the concrete type counts.
        _classUserSessionAttr = this.GetType()
            .GetCustomAttributes()?
            .Where(attr => attr is UserSessionAttribute)
            .Cast<UserSessionAttribute>()
            .FirstOrDefault();
        // Start and stop are skipped only for a class-level UserSessionAttribute in session zero;
        // method-level attributes affect collection routing but not start and stop.
        _doNotRunStartAndStop = _inSessionZero && _classUserSessionAttr != null;

        // Both scans run inside the base constructor, before any derived constructor body.
        // DtpException and NotImplementedException are logged per member; other exceptions leave
        // the constructor.
        FindAndRegisterCollectionMethods(pluginGuid, pluginVersion);
        FindAndRegisterConsumedSystemGlobals();
    }

    /// <summary>
    /// Not required, provided for consistency.
    /// </summary>
    public virtual void OnStart()
    {
    }

    /// <summary>
    /// Not required, provided for consistency.
    /// </summary>
    public virtual void OnStop()
    {
    }

    /// <summary>
    /// Calls <see cref="OnStart"/> unless the collector is bound to a user session while running in session zero.
    /// </summary>
    public void OnPluginStart()
    {
        if (_doNotRunStartAndStop)
        {
            return;
        }

        OnStart();
    }

    /// <summary>
    /// Calls <see cref="OnStop"/> unless the collector is bound to a user session while running in session zero.
    /// </summary>
    public void OnPluginStop()
    {
        if (_doNotRunStartAndStop)
        {
            return;
        }

        OnStop();
    }

    /// <summary>
    /// Gets the metadata of the supported datatypes.
    /// </summary>
    /// <returns>The datatype metadata.</returns>
    public IEnumerable<ICollectionDatatypeMetadata> GetDatatypeMetadata() => _datatypeMiscMap.Select(kvp => kvp.Value.Metadata);

    /// <summary>
    /// Gets the collection of the requested datatype record with a matching itemId from the datastore.
    /// </summary>
    /// <param name="datatypeId">The Datatype.</param>
    /// <param name="itemId">The unique id to identify a specific item.</param>
    /// <param name="cancellationToken">Token to monitor for cancellation requests.</param>
    /// <returns>The datatype record requested.</returns>
    public List<ICollectionDatatypeItem>? CollectData(DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken)
    {
        // An unknown datatype throws, so a null return always means the collection method itself
        // returned null.
        if (!_datatypeMiscMap.TryGetValue(datatypeId, out var misc))
        {
            throw new DtpException($"{nameof(CollectData)}: no datatype of ID = {datatypeId} is supported in {this.GetType()}.");
        }


        // We're running in session zero. Do not call CollectMethod
        if (_inSessionZero && misc.UserSession != null)
        {
            // In session zero a user-session datatype is first collected in the user's process; on
            // success those results are returned and the local method is never called.
            if (Helper.InvokeInUserProcess(p => p.CollectData(datatypeId, itemId, misc.UserSession.ExecutionIdentity, cancellationToken), _agent, _log, out var results))
            {
                return results;
            }

            // The user-process call failed: falling back to local collection is allowed only when
            // DefaultCollection is set, otherwise this throws.
            if (!misc.UserSession.DefaultCollection)
            {
                // This should not happen
                throw new InvalidOperationException("The default data collection in session 0 is not allowed");
            }
            else
            {
                _log.Warning("attempting to collect the data from session 0");
            }
        }

        try
        {
            // Always invoked with exactly (ItemId, CancellationToken), matching the two-parameter
            // shape enforced at registration.
            var methodResult = misc.CollectDataMethod.Invoke(
                                                             this,
                                                             [
                                                                 itemId,
                                                                 cancellationToken
                                                             ]);
            if (methodResult == null)
            {
                return null;
            }

            // OfType drops null elements and elements that are not ICollectionDatatypeItem; for
            // example a returned list of 3 with one null element yields 2 items.
            var items = methodResult is IEnumerable methodResultEnumerable
                ? methodResultEnumerable.OfType<ICollectionDatatypeItem>().ToList()
                : null;

            // Reached only for a non-null result that is not enumerable.
            if (items == null)
            {
                var msg = $"{nameof(CollectData)}: {this.GetType()}.{misc.CollectDataMethod.Name} is returning a result which cannot be upcast to {typeof(List<IDatatypeItem>)}.";
                _log?.Error(msg);
                throw new DtpException(msg);
            }

            return items;
        }
        catch (TargetInvocationException tie)
        {
            _log?.Error($"{nameof(CollectData)}: {tie.Message}");
            // Rethrows the collection method's own exception with its original stack trace instead
            // of the reflection wrapper; the throw below never runs.
            ExceptionDispatchInfo.Capture(tie.InnerException!).Throw();
            throw;
        }
        catch (Exception e)
        {
            // Includes the DtpException thrown above; all are logged and rethrown unchanged.
            _log?.Error($"{nameof(CollectData)}: {e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Defines the method signature for the Datatype value changed event.
    /// </summary>
    public event EventHandler<DatatypeValueChangedArg>? DatatypeValueChanged;

    /// <summary>
    /// Activate the collector for the specified datatype identifier.
    /// </summary>
    /// <param name="datatypeId">The datatype id to activate the collector for.</param>
    /// <param name="ct">CancellationToken object to monitor for cancellation requests.</param>
    /// <returns>A Task not returning any value.</returns>
    public async Task OnActivateAsync(
        DatatypeId datatypeId,
        CancellationToken ct)
    {
        if (!_datatypeMiscMap.TryGetValue(datatypeId, out var misc))
        {
            throw new DtpException($"{nameof(OnActivateAsync)}: no datatype of ID = {datatypeId} is supported in {this.GetType()}.");
        }

        // Activation and deactivation of one datatype share this one-slot semaphore, held across
        // the await, so they never overlap; other datatypes are not blocked. Cancellation while
        // waiting propagates because it happens before the try.
        using var _ = misc.ActivateSem.DisposableWait(ct);
        // Repeated activation is a no-op.
        if (misc.IsActivated)
        {
            return;
        }

        try
        {
            if (misc.Activate != null)
            {
                await misc.Activate(ct);
            }

            // Set only after Activate completes; if it throws, the error is logged, the returned
            // task still succeeds, and the flag stays false so a later call tries again.
            misc.IsActivated = true;
        }
        catch (Exception e)
        {
            // For this version, logging and moving on is acceptable.
            _log.Error(e, $"An exception occurred while activating datatype {datatypeId}");
        }
    }

    /// <summary>
    /// Deactivate the collector for the specified datatype identifier.
    /// </summary>
    /// <param name="datatypeId">The datatype id to deactivate the collector for.</param>
    /// <param name="ct">CancellationToken object to monitor for cancellation requests.</param>
    /// <returns>A Task not returning any value.</returns>
    public async Task OnDeactivateAsync(
        DatatypeId datatypeId,
        CancellationToken ct)
    {
        if (!_datatypeMiscMap.TryGetValue(datatypeId, out var misc))
        {
            throw new DtpException($"{nameof(OnDeactivateAsync)}: no datatype of ID = {datatypeId} is supported in {this.GetType()}.");
        }

        using var _ = misc.ActivateSem.DisposableWait(ct);
        // Deactivating an inactive datatype is a no-op.
        if (!misc.IsActivated)
        {
            return;
        }

        try
        {
            if (misc.Deactivate != null)
            {
                await misc.Deactivate(ct);
            }

            // Cleared only after Deactivate completes; on failure the datatype stays activated and
            // the task still succeeds.
            misc.IsActivated = false;
        }
        catch (Exception e)
        {
            // For this version, logging and moving on is acceptable.
            _log.Error(e, $"An exception occurred while deactivating down datatype {datatypeId}");
        }
    }

    /// <summary>
    /// Raises the Datatype Value Changed Event.
    /// This is the default implementation of the event handler.
    /// The derived classes are expected to use this default implementation to raise the event.
    /// </summary>
    /// <param name="args">Arguments to the event.</param>
    protected virtual void OnDatatypeValueChanged(DatatypeValueChangedArg args)
    {
        _log.Verbose(args.DatatypeId, "Raising DatatypeValueChanged event.");
        DatatypeValueChanged?.SafeInvokeAndThrow(this, args, _log);
    }

    private void FindAndRegisterCollectionMethods(Guid pluginGuid, Version pluginVersion)
    {
        var pluginType = GetType();
        var methods = pluginType
                      .GetMethodsWithAttribute<CollectionMethodAttribute>();

        var activationMethods = pluginType
                                .GetMethodsAndAttribute<ActivateAttribute>();

        var deactivationMethods = pluginType
                                  .GetMethodsAndAttribute<DeactivateAttribute>();

        // Each marked method is validated on its own; a rejected one is logged and skipped while
        // the rest still register.
        foreach (var method in methods)
        {
            try
            {
                //// The method does not return a list of DatatypeItems.
                if (!ValidateCollectionReturnType(
                        method.ReturnType,
                        out var datatypeType))
                {
                    throw new DtpException(
                        $"Incorrect usage of return type {method.ReturnType} on method {method.Name}. " +
                        "The method does not return a valid List of DatatypeItem.");
                }

                //// The parameter list does not contain an ItemId or does not end with a CancellationToken
                if (!ValidateCollectionMethodArguments(
                        method.GetParameters(),
                        out var missingParameters))
                {
                    throw new DtpException(
                        $"Incorrect parameter list on method {method.Name}. " +
                        $"The method does not have parameter {string.Join(", ", missingParameters!)}");
                }

                // Matched by the attribute's DatatypeType against T from
                // List<CollectionDatatypeItem<T>>.
                var pluginActivationMethods = activationMethods.Where(m => m.Item2.DatatypeType == datatypeType)
                                                               .Select(m => m.Item1);

                if (pluginActivationMethods.Count() > 1)
                {
                    throw new DtpException("The datatype " + datatypeType!.Name + " must have only one activation method");
                }

                var pluginDeactivationMethods = deactivationMethods.Where(m => m.Item2.DatatypeType == datatypeType)
                                                                   .Select(m => m.Item1);

                if (pluginDeactivationMethods.Count() > 1)
                {
                    throw new DtpException("The datatype " + datatypeType!.Name + " must have only one deactivation method");
                }

                // With each count at most one, equal counts mean both are present or neither is.
                if (pluginActivationMethods.Count() != pluginDeactivationMethods.Count())
                {
                    throw new DtpException("The plugin must implement both activate and deactivate if either is implemented for " + datatypeType!.Name);
                }

                // Get metadata of the class.
                var metadata = ((IMetadataProvider<CollectionDatatypeMetadata>)Activator.CreateInstance(datatypeType!)!).Metadata;
                // A datatype type may map to only one DatatypeId, and the next check lets each
                // DatatypeId map to only one method.
                var existingMisc = _datatypeMiscMap.Values.FirstOrDefault(misc => misc.DatatypeType == datatypeType);

                if (existingMisc != null && existingMisc.Metadata.DatatypeId != metadata.DatatypeId)
                {
                    throw new DtpException("There are multiple collection methods defined for datatype '" + datatypeType!.Name + "'...");
                }

                if (_datatypeMiscMap.ContainsKey(metadata.DatatypeId))
                {
                    throw new DtpException("There are multiple collection methods defined for datatype '" + datatypeType!.Name + "'...");
                }

                // Stamps the plugin identity onto the metadata instance created just above.
                metadata.PluginId = pluginGuid;
                metadata.PluginVersion = pluginVersion;

                // Registration comes last, so a method that fails any check leaves no entry.
                _datatypeMiscMap[metadata.DatatypeId] = new DatatypeMisc
                {
                    DatatypeType = datatypeType!,
                    Metadata = metadata,
                    CollectDataMethod = method,
                    UserSession = method.GetCustomAttributes().GetFirstOrNull<UserSessionAttribute>() ?? _classUserSessionAttr,
                    Activate = CreateActivationDelegate(pluginActivationMethods.FirstOrDefault()),
                    Deactivate = CreateActivationDelegate(pluginDeactivationMethods.FirstOrDefault()),
                };
            }
            catch (Exception e) when ((e is DtpException) || (e is NotImplementedException))
            {
                // Also catches the DtpException for a wrong parameter count. Failures from
                // creating the datatype instance or binding the activation delegates are of other
                // types and propagate.
                var msg = pluginType.Name + ": Error building metadata and routing information: " + e.Message;
                _log?.Error(msg);
            }
        }
    }

    private void FindAndRegisterConsumedSystemGlobals()
    {
        var pluginType = GetType();

        // Retrieve all properties to find properties with SystemGlobalAttribute.
        var properties = pluginType.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                                    .Select(p => new { p, attr = (SystemGlobalAttribute?)p.GetCustomAttribute(typeof(SystemGlobalAttribute)) })
                                    .Where(p => p.attr != null);
        // Static and non-public properties are scanned as well.
        foreach (var propertyInfo in properties)
        {
            var prop = propertyInfo.p;
            var attr = propertyInfo.attr!;

            try
            {
                // Created only when at least one marked property exists, then shared by all of
                // them.
                Subscriber ??= new SystemGlobalsSubscriber(this, _log);
                // A property without a setter is rejected before any subscription is made.
                if (prop.SetMethod == null)
                {
                    throw new DtpException("Property " + prop.Name + " must provide a setter to use SystemGlobalAttribute");
                }

                if (!Subscriber.SubscribeToProperty(attr.Property, prop))
                {
                    throw new DtpException("Failed to subscribe to property " + Enum.GetName(attr.Property));
                }
            }
            catch (Exception e) when ((e is DtpException) || (e is NotImplementedException))
            {
                var msg = pluginType.Name + ": Error subscribing for system global properties: " + e.Message;
                _log?.Error(msg);
            }
        }
    }

    /// <summary>
    /// Accepts only List&lt;CollectionDatatypeItem&lt;T&gt;&gt; where T implements
    /// IMetadataProvider&lt;CollectionDatatypeMetadata&gt;, then reports T. For example,
    /// List&lt;CollectionDatatypeItem&lt;Foo&gt;&gt; yields Foo, while List&lt;Foo&gt; or
    /// IList&lt;CollectionDatatypeItem&lt;Foo&gt;&gt; yields false.
    /// </summary>
    private static bool ValidateCollectionReturnType(
        Type returnType,
        out Type? datatypeType)
    {
        datatypeType = null;

        //// Make sure the return type is a List<T> where T is a DatatypeItem.
        if (!returnType.IsGenericType ||
            returnType.GetGenericTypeDefinition() != typeof(List<>))
        {
            return false;
        }

        var returnTypeParam = returnType.GetGenericArguments().FirstOrDefault();
        if (returnTypeParam == null ||
            !returnTypeParam.IsGenericType)
        {
            return false;
        }

        if (returnTypeParam.GetGenericTypeDefinition() != typeof(CollectionDatatypeItem<>))
        {
            return false;
        }

        var datatypeItemTypeParam = returnTypeParam.GetGenericArguments().First();
        // GetInterfaces includes interfaces inherited from base types, but the generic argument
        // must match exactly.
        if (!datatypeItemTypeParam.GetInterfaces().Contains(typeof(IMetadataProvider<CollectionDatatypeMetadata>)))
        {
            return false;
        }

        datatypeType = datatypeItemTypeParam;
        return true;
    }

    //// This methods make sure the parameter list starts with an ItemId and ends with a CancellationToken.
    private static bool ValidateCollectionMethodArguments(
        ParameterInfo[] parameters,
        out List<string>? missingParameters)
    {
        missingParameters = [];

        // A wrong parameter count throws instead of being reported through missingParameters.
        if (parameters.Length != 2)
        {
            throw new DtpException("The number of parameters on a collection method must be 2.");
        }

        var index = 0;

        // Compared by exact type, so a derived type is not accepted.
        if (parameters.ElementAt(index++).ParameterType != typeof(ItemId))
        {
            missingParameters.Add("ItemId itemId");
        }

        if (parameters.ElementAt(index++).ParameterType != typeof(CancellationToken) &&
            parameters.ElementAt(index - 1).ParameterType != typeof(ValueType))
        {
            missingParameters.Add("CancellationToken cancellationToken");
        }

        // For example, (string, CancellationToken) returns false with ["ItemId itemId"].
        return !missingParameters.Any();
    }

    private int? CountEventHandlers() => DatatypeValueChanged?.GetInvocationList().Length;

    private delegate Task ActivationDelegate(CancellationToken ct);

    private ActivationDelegate? CreateActivationDelegate(MethodInfo? method)
    {
        if (method == null)
        {
            return null;
        }

        // A void method runs on the thread pool through reflection, so its exceptions arrive
        // wrapped. Any other return type is bound directly and must match Task(CancellationToken),
        // otherwise CreateDelegate throws ArgumentException.
        return method.ReturnType == typeof(void)
            ? new ActivationDelegate(async (ct) => await Task.Run(() => method.Invoke(this, [ct])))
            : (ActivationDelegate)Delegate.CreateDelegate(typeof(ActivationDelegate), this, method);
    }

    /// <summary>
    /// Per-datatype routing and activation state.
    /// </summary>
    private class DatatypeMisc
    {
        public Type DatatypeType = null!;

        public ICollectionDatatypeMetadata Metadata = null!;

        public MethodInfo CollectDataMethod = null!;

        public ActivationDelegate? Activate;

        public ActivationDelegate? Deactivate;

        /// <summary>
        /// Read and written only while ActivateSem is held.
        /// </summary>
        public bool IsActivated;

        public SemaphoreSlim ActivateSem = new SemaphoreSlim(1, 1);
        
        public UserSessionAttribute? UserSession;
    }

    /// <summary>
    /// Defines an attribute that marks a method as a Collection method that can be discovered via reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    protected sealed class CollectionMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Defines an attribute that marks a property as a System global that can be discovered via reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    protected class SystemGlobalAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemGlobalAttribute"/> class.
        /// </summary> 
        /// <param name="property">The global system property this attribute refers to.</param>
        public SystemGlobalAttribute(GlobalProperty property)
        {
            Property = property;
        }

        /// <SUMMARY>
        /// The global system property this attribute refers to.
        /// </SUMMARY>
        public GlobalProperty Property { get; init; }
    }

    /// <summary>This class provides arguments for the built in SystemGlobalUpdate event.</summary>
    public class SystemGlobalUpdateEventArgs : EventManagerArgs
    {
        /// <summary>Initializes a new instance of the <see cref="SystemGlobalUpdateEventArgs" /> class.</summary>
        /// <param name="propertyValue">The updated system global property value.</param>
        public SystemGlobalUpdateEventArgs(object propertyValue)
            : base(null)
        {
            this.PropertyValue = propertyValue;
        }

        /// <summary>Gets the updated propert value.</summary>
        /// <value>The property value.</value>
        public object PropertyValue
        {
            get;

            init;
        }
    }

    /// <summary>
    /// Defines an attribute that marks a method as an activation method that can be discovered via reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    protected class ActivateAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateAttribute"/> class.
        /// </summary>
        public ActivateAttribute(Type datatypeType)
        {
            ArgumentNullException.ThrowIfNull(datatypeType);
            DatatypeType = datatypeType;
        }

        /// <SUMMARY>
        /// The datatype type the method activates.
        /// </SUMMARY>
        public Type DatatypeType { get; private init; }
    }

    /// <summary>
    /// Defines an attribute that marks a method as a Deactivation method that can be discovered via reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    protected class DeactivateAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeactivateAttribute"/> class.
        /// </summary>
        public DeactivateAttribute(Type datatypeType)
        {
            ArgumentNullException.ThrowIfNull(datatypeType);
            DatatypeType = datatypeType;
        }

        /// <SUMMARY>
        /// The datatype type the method deactivates.
        /// </SUMMARY>
        public Type DatatypeType { get; private init; }
    }
}

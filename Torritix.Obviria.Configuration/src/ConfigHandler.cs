/*
 * Maps a configuration container type to hierarchical keys and forwards reads and writes of its
 * properties to a ConfigSelector. The constructor turns each declared ConfigValue<T> or
 * ConfigItem<T> property into an IConfigProperty through a cached compiled factory, and builds
 * backslash-separated base keys from the chain of handlers of the enclosing types. Get and Set
 * join the base key with a property name before calling the selector. Nested handlers, found
 * lazily through ConfigManager.FindHandler and matched by type name, let ResetAll, Export, Import
 * and the path lookups descend into nested types.
 */
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

using static System.Linq.Enumerable;

namespace Torritix.Obviria.Configuration
{
    public sealed class ConfigHandler
    {
        /// <summary>
        /// Separator between key parts, used both when building base keys and when appending a
        /// property name.
        /// </summary>
        private const string STRING_KEY_DELIMITER = "\\";
        private const char CHAR_KEY_DELIMITER = '\\';

        /// <summary>
        /// Shared by every handler: one compiled factory per value type, filled under a lock on the
        /// dictionary itself, so the ConfigProperty&lt;T&gt; constructor is looked up by reflection
        /// only once for each T.
        /// </summary>
        private static readonly Dictionary<Type, Func<PropertyInfo, IConfigProperty>> _CreateConfigPropertyMap = new Dictionary<Type, Func<PropertyInfo, IConfigProperty>>();

        private readonly Type _ContainerType;
        private readonly string _NameOverride;

        /// <summary>
        /// Holds every handler name in the chain and is used in import error messages; _BaseKey
        /// differs only when skipRootHandlerName drops the first name, and it is the prefix of
        /// every selector key.
        /// </summary>
        private string _UnabridgedBaseKey;
        private string _BaseKey;
        
        private readonly List<IConfigProperty> _PropertyList;
        private Dictionary<string, IConfigProperty> _PropertyMap;
        /// <summary>
        /// Built on first use and keyed by each property's Name; import and path lookups share it.
        /// </summary>
        private Dictionary<string, IConfigProperty> PropertyMap => _PropertyMap ?? (_PropertyMap = _PropertyList.ToDictionary(item => item.Name, item => item));

        private List<ConfigHandler> _NestedHandlerList;
        /// <summary>
        /// Evaluated once on first use, keeping only the declared nested types for which
        /// ConfigManager.FindHandler returns a handler.
        /// </summary>
        private List<ConfigHandler> NestedHandlerList => _NestedHandlerList ?? (_NestedHandlerList = _ContainerType.GetTypeInfo().DeclaredNestedTypes.Select(typeInfo => typeInfo.AsType()).Select(ConfigManager.FindHandler).Where(handler => handler != null).ToList());

        private Dictionary<string, ConfigHandler> _NestedHandlerMap;
        /// <summary>
        /// Keyed by the nested container's type name rather than by Name, which matches the scope
        /// names ExportTree writes.
        /// </summary>
        private Dictionary<string, ConfigHandler> NestedHandlerMap => _NestedHandlerMap ?? (_NestedHandlerMap = NestedHandlerList.ToDictionary(item => item._ContainerType.Name, item => item));

        private readonly ConfigSelector _ConfigSelector;

        internal string Name => _NameOverride ?? _ContainerType.Name;

        internal ConfigHandler(Type containerType, string nameOverride, bool skipRootHandlerName, ConfigSelector configSelector)
        {
            _ContainerType = containerType;
            _NameOverride = nameOverride;
            _PropertyList = containerType.GetTypeInfo().DeclaredProperties.Select(propertyInfo => {
                var voidConfigValueType = typeof(ConfigProperty<>);
                var propertyType = propertyInfo.PropertyType;

                // Properties of any other type yield null and are dropped by the Where below; for
                // ConfigValue<int> or ConfigItem<int> the value type is int and a
                // ConfigProperty<int> is created.
                if (propertyType.GetTypeInfo().IsGenericType && (propertyType.GetGenericTypeDefinition() == typeof(ConfigValue<>) ||
                        propertyType.GetGenericTypeDefinition() == typeof(ConfigItem<>)))
                {
                    var valueType = propertyType.GenericTypeArguments[0];

                    Func<PropertyInfo, IConfigProperty> createPropertyObj;
                    lock (_CreateConfigPropertyMap)
                    {
                        if (!_CreateConfigPropertyMap.TryGetValue(valueType, out createPropertyObj))
                        {
                            var configProperty = voidConfigValueType.MakeGenericType(valueType);
                            var constructor = configProperty.GetConstructor(new Type[] { typeof(PropertyInfo) });

                            if (constructor != null)
                            {
                                var propertyInfoExpression = Expression.Parameter(typeof(PropertyInfo), "propertyInfo");

                                // Compiles propertyInfo => (IConfigProperty)new
                                // ConfigProperty<T>(propertyInfo) and caches it in the same step
                                // it is assigned for use below.
                                _CreateConfigPropertyMap.Add(valueType, createPropertyObj = Expression.Lambda<Func<PropertyInfo, IConfigProperty>>(Expression.Convert(Expression.New(constructor, propertyInfoExpression), typeof(IConfigProperty)), propertyInfoExpression).Compile());
                            }
                            else
                                throw new InvalidOperationException("Unable to find a constructor taking one argument of type " + nameof(PropertyInfo) + " for \"" + configProperty.Name + "\" type");
                        }
                    }

                    return createPropertyObj(propertyInfo);
                }

                return null;

            }).Where(configProperty => configProperty != null).ToList();

            // Starts with this handler followed by the handlers of its declaring types, drops
            // types without one, and reverses the sequence, so this handler is visited last and
            // its name is appended after those enclosing it.
            using (var handlerEnumerator = Repeat(this, 1).Concat(containerType.DeclaringTypes().Select(ConfigManager.FindHandler)).Where(handler => handler != null).Reverse().GetEnumerator())
            {
                var unabridgedKeyBuilder = new StringBuilder();
                var keyBuilder = new StringBuilder();

                if (handlerEnumerator.MoveNext())
                {
                    OneHandler(out var currentHandler, out var handlerName);
                    // With skipRootHandlerName set, the first handler's name goes only into the
                    // unabridged key, and the base keys of it and every later handler lack it.
                    if (!skipRootHandlerName)
                    {
                        keyBuilder.Append(CHAR_KEY_DELIMITER);
                        keyBuilder.Append(handlerName);
                    }

                    AssignBaseKey(currentHandler);

                    // For handlers named App and then Ui, the unabridged keys are \App and
                    // \App\Ui; the base keys are the same unless the root is skipped, in which
                    // case Ui's base key is \Ui.
                    while (handlerEnumerator.MoveNext())
                    {
                        OneHandler(out currentHandler, out handlerName);

                        keyBuilder.Append(CHAR_KEY_DELIMITER);
                        keyBuilder.Append(handlerName);

                        AssignBaseKey(currentHandler);
                    }
                }

                void OneHandler(out ConfigHandler currentHandler, out string handlerName)
                {
                    currentHandler = handlerEnumerator.Current;
                    handlerName = currentHandler._NameOverride ?? currentHandler._ContainerType.Name;

                    unabridgedKeyBuilder.Append(CHAR_KEY_DELIMITER);
                    unabridgedKeyBuilder.Append(handlerName);

                    // Handlers whose keys were already built keep them; only keys still null,
                    // which includes this new handler's, take the prefix built so far, and
                    // AssignBaseKey follows the same rule.
                    if (currentHandler._UnabridgedBaseKey == null)
                    {
                        currentHandler._UnabridgedBaseKey = unabridgedKeyBuilder.ToString();
                    }
                }
                void AssignBaseKey(ConfigHandler handler)
                {
                    if (handler._BaseKey == null)
                    {
                        handler._BaseKey = keyBuilder.ToString();
                    }
                }
            }

            _ConfigSelector = configSelector;
        }
        public ConfigValue<T> Get<T>(T defaultValue, [CallerMemberName] string propertyName = null)
        {
            // Wraps the default in a lambda so every read goes through the Func overloads below.
            return Get(() => defaultValue, propertyName);
        }
        public ConfigMetadata Get(ConfigMetadata defaultMetadata, [CallerMemberName] string propertyName = null)
        {
            return Get(() => defaultMetadata, propertyName);
        }
        public ConfigValue<T> Get<T>(Func<T> getDefaultValue, [CallerMemberName] string propertyName = null)
        {
            return _ConfigSelector.Get(GetFullKey(propertyName), getDefaultValue);
        }
        public ConfigMetadata Get(Func<ConfigMetadata> getDefaultMetadata, [CallerMemberName] string propertyName = null)
        {
            return _ConfigSelector.Get(GetFullKey(propertyName), getDefaultMetadata);
        }
        public void Set<T>(ConfigValue<T> value, [CallerMemberName] string propertyName = null)
        {
            _ConfigSelector.Set(GetFullKey(propertyName), value);
        }
        public void Set(ConfigMetadata metadata, [CallerMemberName] string propertyName = null)
        {
            _ConfigSelector.Set(GetFullKey(propertyName), metadata);
        }

        /// <summary>
        /// Resets this handler's own properties first, then, when recursively is set, each nested
        /// handler in the same depth-first way.
        /// </summary>
        public void ResetAll(bool recursively)
        {
            _PropertyList.Execute(property => property.ResetValue());

            if (recursively)
            {
                NestedHandlerList.Execute(handler => handler.ResetAll(recursively: true));
            }
        }

        public void Export(IConfigExporter configExporter, bool recursively)
        {
            // Finish sits in the finally block, so it follows Start even when ExportTree throws.
            configExporter.Start();

            try
            {
                ExportTree(configExporter, recursively);
            }
            finally
            {
                configExporter.Finish();
            }
        }
        public void Import(IConfigImporter configImporter, bool recursively)
        {
            // The first item must open this handler's scope, but its name is not compared with
            // this handler's.
            var firstImportItem = configImporter.Read();

            if (firstImportItem is ScopeItem)
            {
                // Reads the item after the opening scope and lets ImportTree consume items until
                // the matching scope end or the end of input.
                ImportTree(importItem: configImporter.Read(), configImporter, recursively);
            }
            else
                throw new InvalidFormatException("ScopeItem was expected for '" + _UnabridgedBaseKey + "' handler");
        }

        public void Flush()
        {
            _ConfigSelector.Flush();
        }

        /// <summary>
        /// GetConfigProperty returns failures inside the result instead of throwing them, so Exists
        /// turns them into false while the accessors below rethrow them through ThrowIfException.
        /// </summary>
        internal bool Exists(Path<Dot> path) => GetConfigProperty(path, this).IsSucceeded;
        internal object GetValue(Path<Dot> path)
        {
            var targetProperty = GetConfigProperty(path, this);

            targetProperty.ThrowIfException();

            // Returns the bare value unwrapped from the ConfigValue the property yields.
            return targetProperty.Value.GetValue().Value;
        }
        internal object SetValue(Path<Dot> path, object value)
        {
            var targetProperty = GetConfigProperty(path, this);

            targetProperty.ThrowIfException();

            return targetProperty.Value.SetValue(value);
        }
        internal ConfigMetadata GetMetadata(Path<Dot> path)
        {
            var targetProperty = GetConfigProperty(path, this);

            targetProperty.ThrowIfException();

            return targetProperty.Value.GetMetadata();
        }
        internal object SetMetadata(Path<Dot> path, ConfigMetadata value)
        {
            var targetProperty = GetConfigProperty(path, this);

            targetProperty.ThrowIfException();

            return targetProperty.Value.SetMetadata(value);
        }

        private void ExportTree(IConfigExporter configExporter, bool recursively)
        {
            // The scope name is the type name, ignoring any name override, so Import can match it
            // against NestedHandlerMap keys.
            var containerName = _ContainerType.Name;

            configExporter.EnterScope(containerName);

            try
            {
                _PropertyList.Execute(property =>
                {
                    var value = property.GetValue();
                    var metadata = property.GetMetadata();

                    // A null IsDefault is exported as false.
                    configExporter.Add(property.Name, property.GetValueType(), value.Value, value.IsDefault.GetValueOrDefault(), metadata);
                });

                if (recursively)
                {
                    // Nested scopes end up inside this one because ExitScope runs only after them.
                    NestedHandlerList.Execute(handler => handler.ExportTree(configExporter, recursively: true));
                }
            }
            finally
            {
                configExporter.ExitScope(containerName);
            }
        }
        /// <summary>
        /// Consumes the items of one scope, starting with importItem, until that scope's Ending
        /// item returns or Read yields null.
        /// </summary>
        private void ImportTree(ImportItem importItem, IConfigImporter configImporter, bool recursively)
        {
            while (true)
            {
                switch (importItem)
                {
                    case ScopeItem scopeItem:

                        switch (scopeItem.Occurence)
                        {
                            case ScopeOccurence.Beginning:
                                {
                                    if (recursively)
                                    {
                                        // With recursively false, the whole nested scope is
                                        // skipped, including its items and nested scopes.
                                        if (NestedHandlerMap.TryGetValue(scopeItem.Name, out var handler))
                                        {
                                            // The nested call reads through the nested scope's
                                            // Ending and returns, after which this loop reads the
                                            // next item of its own scope.
                                            handler.ImportTree(importItem: configImporter.Read(), configImporter, recursively: true);
                                        }
                                        else
                                            throw new InvalidFormatException($"Unable to find '{scopeItem.Name}' sub-handler in '{_UnabridgedBaseKey}' handler");
                                    }
                                    else
                                    {
                                        // depth counts scopes still open in the skipped part:
                                        // after Begin A, the items Begin B, End B, End A take it
                                        // from 1 to 2, 1 and 0, and skipping stops after End A.
                                        var depth = 1;

                                        while (depth > 0)
                                        {
                                            var skippedItem = configImporter.Read();

                                            // Input that ends inside a skipped scope ends the
                                            // whole import without an error.
                                            if (skippedItem == null)
                                            {
                                                return;
                                            }

                                            if (skippedItem is ScopeItem skippedScope)
                                            {
                                                if (skippedScope.Occurence == ScopeOccurence.Beginning)
                                                    depth++;
                                                else if (skippedScope.Occurence == ScopeOccurence.Ending)
                                                    depth--;
                                            }
                                        }
                                    }

                                    break;
                                }
                            // Ends this scope, and the caller continues with the item after it.
                            case ScopeOccurence.Ending:

                                return;

                            default:

                                throw new ArgumentOutOfRangeException(nameof(ScopeItem.Occurence));
                        }

                        break;

                    case PropertyItem propertyItem:

                        // Each property item sets both value and metadata; a name unknown to this
                        // handler stops the import with an exception.
                        if (PropertyMap.TryGetValue(propertyItem.Name, out var configProperty))
                        {
                            configProperty.SetValue(propertyItem.Value);
                            configProperty.SetMetadata(propertyItem.Metadata);
                        }
                        else
                            throw new InvalidFormatException($"Unable to find '{propertyItem.Name}' property in '{_UnabridgedBaseKey}' handler");

                        break;

                    default:

                        throw new InvalidOperationException("Unexpected '" + importItem.GetType().Name + "' import item");
                }

                // A null item means the input is exhausted and ends the loop.
                importItem = configImporter.Read();

                if (importItem != null)
                {
                    continue;
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Walks a path one part at a time: each part but the last names a nested handler, and the
        /// last names a property of the handler reached. A path with parts Ui and Theme goes to the
        /// nested handler of type Ui and then to its property Theme; a missing part yields a failed
        /// result carrying an InvalidOperationException.
        /// </summary>
        static FlagResult<IConfigProperty> GetConfigProperty(Path<Dot> path, ConfigHandler handler)
        {
            if (path.PartCount > 1)
            {
                var sectionName = path[0];

                if (handler.NestedHandlerMap.TryGetValue(sectionName, out var nestedHandler))
                {
                    return GetConfigProperty(path.Subpath(1) /* Recursive call */, nestedHandler);
                }
                else
                    return new FlagResult<IConfigProperty>(new InvalidOperationException($"Unable to find \"{sectionName}\" nested section in \"{handler._BaseKey}\""));
            }
            else
            {
                // With one part left, the path's string form is the property name.
                var propertyName = (string)path;

                if (handler.PropertyMap.TryGetValue(propertyName, out var property))
                {
                    return new FlagResult<IConfigProperty>(true, property);
                }
                else
                    return new FlagResult<IConfigProperty>(new InvalidOperationException($"Unable to find \"{propertyName}\" property in \"{handler._BaseKey}\""));
            }
        }

        /// <summary>
        /// Joins the base key and the property name with a backslash, so base key \App\Ui and
        /// property Theme give \App\Ui\Theme.
        /// </summary>
        private string GetFullKey(string lastKeyPart)
        {
            return string.Join(STRING_KEY_DELIMITER, _BaseKey, lastKeyPart);
        }
    }
}

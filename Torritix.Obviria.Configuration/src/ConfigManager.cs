/*
 * Keeps two per-type maps behind static entry points: Configure registers a selector and a
 * root-name flag for a sealed top-level type, InternalGetHandler builds a ConfigHandler from the
 * nearest registered enclosing type, and FindHandler finds the handler a container already holds
 * in a static field. ResetAll, Export, Import and Flush all go through FindHandler, so they act on
 * the handler stored by the type or its direct base, not on a newly built one. Configure must run
 * before a handler is built for a type, because the registration is only read when the handler is
 * built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;

namespace Torritix.Obviria.Configuration
{
    public static class ConfigManager
    {
        /// <summary>
        /// Looks for a single declared field of type ConfigHandler on the type, then on its direct
        /// base type, and reads it as a static field. The first answer for each type, null
        /// included, is cached permanently, so a later change to that field is not seen.
        /// SingleOrDefault throws when a type declares two such fields.
        /// </summary>
        internal static ConfigHandler FindHandler(Type containerType)
        {
            return _TypeToConfigHandlerMap.GetOrAdd(containerType,
                key =>
                    key.GetTypeInfo().DeclaredFields.SingleOrDefault(field => field.FieldType == typeof(ConfigHandler))
                        ?.GetValue(null) as ConfigHandler ??
                    key.BaseType?.GetTypeInfo().DeclaredFields
                        .SingleOrDefault(field => field.FieldType == typeof(ConfigHandler))?.GetValue(null) as
                        ConfigHandler);
        }

        [Obsolete(
             "Please use Config<T> base class for configuration declaration instead of directly creating static ConfigHandler")]
        public static ConfigHandler GetHandler(Type containerType, string nameOverride = null)
        {
            return InternalGetHandler(containerType, nameOverride);
        }

        public static void Configure(Type topContainerType, ConfigSelector configSelector, bool skipRootHandlerName = true)
        {
            if (topContainerType.GetTypeInfo().IsSealed && !topContainerType.IsNested)
            {
                // Indexer assignment, so a second Configure for the same type replaces the earlier
                // selector and flag.
                _TypeToConfigHandlerInfoMap[topContainerType] = new ConfigHandlerInfo(configSelector,
                    skipRootHandlerName);
                // A Config class's [AppSetting] properties are read when its handler is made: make it now.
                if (topContainerType.BaseType?.IsGenericType == true && topContainerType.BaseType.GetGenericTypeDefinition() == typeof(Config<>))
                {
                    // RunClassConstructor runs a type initializer at most once, so if the handler
                    // was already built this call changes nothing.
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(topContainerType.BaseType.TypeHandle);
                }
            }
            else
            {
                throw new ArgumentException("Top container type must be a not nested sealed class");
            }
        }

        public static void ResetAll(Type containerType, bool recursively = true)
        {
            FindHandler(containerType).ResetAll(recursively);
        }

        public static void Export(Type containerType, IConfigExporter configExporter, bool recursively = true)
        {
            FindHandler(containerType).Export(configExporter, recursively);
        }

        public static void Import(Type containerType, IConfigImporter configImporter, bool recursively = true)
        {
            FindHandler(containerType).Import(configImporter, recursively);
        }

        public static void Flush(Type containerType)
        {
            AppSettingAttribute.Save(containerType, FindHandler(containerType));
            FindHandler(containerType).Flush();
        }

        internal static ConfigHandler InternalGetHandler(Type containerType, string nameOverride = null)
        {
                // Walks from the type outward through its declaring types: for Outer.Inner with
                // only Outer configured, Inner's handler gets Outer's selector and root-name flag.
                for (Type? iterType = containerType; iterType is not null; iterType = iterType.DeclaringType)
                {
                    if (_TypeToConfigHandlerInfoMap.TryGetValue(iterType, out var info))
                    {
                        return new ConfigHandler(containerType, nameOverride, info.SkipRootHandlerName,
                                info.ConfigSelector);
                    }
                }
            

            // No enclosing type was configured, so root-name skipping is used with a selector over
            // one in-memory storage. Each call builds a new handler; nothing here caches it.
            return new ConfigHandler(containerType, nameOverride, true,
                new FirstReadLastWriteSelector(new ConfigStorage[] { new InMemoryStorage() }));
        }

        #region Internal types

        private sealed class ConfigHandlerInfo
        {
            public ConfigSelector ConfigSelector { get; }
            public bool SkipRootHandlerName { get; }

            public ConfigHandlerInfo(ConfigSelector configSelector, bool skipRootHandlerName)
            {
                ConfigSelector = configSelector;
                SkipRootHandlerName = skipRootHandlerName;
            }
        }

        #endregion

        #region Data members

        private static readonly Dictionary<Type, ConfigHandlerInfo> _TypeToConfigHandlerInfoMap = new();
        private static readonly ConcurrentDictionary<Type, ConfigHandler> _TypeToConfigHandlerMap = new();

        #endregion
    }
}

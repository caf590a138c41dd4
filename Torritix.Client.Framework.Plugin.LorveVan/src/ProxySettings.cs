/*
 * Turns the plugin's loaded suggestion, sticky-banner and URL element lists into a fixed array of
 * proxy settings, built once when the class is first used. For each element with an ID, it emits
 * an empty runtime type named after that ID and closes Status<> over it, so each element gets its
 * own static Value store, which it registers through the plugin's ConfigureSetting method. A
 * readable and writable Status setting is then added, followed by optional fixed-value settings
 * for the element's URL, Duration and Unit.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using RalveZa.Plugin.LorveVan.DisplayableElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace RalveZa.Plugin.LorveVan
{
    internal sealed class ProxySettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProxySettings));

        /// <summary>
        /// Categories are processed in this order, so the array holds suggestion items first, then
        /// sticky banners, then URLs; a category that fails only logs and leaves the others intact.
        /// </summary>
        static ProxySettings()
        {
            List<ProxySettingsItem> list = new List<ProxySettingsItem>();

            SetupDisplayableElementSettings(list, DisplayableElementType.Suggestion, LorveVan.SupportedSuggestions);
            SetupDisplayableElementSettings(list, DisplayableElementType.StickyBanner, LorveVan.SupportedStickies);
            SetupDisplayableElementSettings(list, DisplayableElementType.Url, LorveVan.Urls);

            ProxySettingsItems = list.ToArray();
        }

        private static void SetupDisplayableElementSettings(List<ProxySettingsItem> list, DisplayableElementType type, List<DisplayableElement> elements)
        {
            // The plural of the enum name becomes both the dynamic assembly name and the first segment of
            // every setting name, for example "Suggestions.<ID>.Status".
            string name = Enum.GetName(typeof(DisplayableElementType), type) + "s";
            if (string.IsNullOrEmpty(name))
            {
                _Logger.Error($"Not supported type {type}");
                return;
            }

            // A category whose list was never loaded contributes no settings.
            if (elements == null)
            {
                _Logger.Error(name + " not loaded");
                return;
            }

            // Looked up by name because it must be closed over a type that only exists at runtime.
            MethodInfo info = typeof(LorveVan).GetMethod("ConfigureSetting");
            if (info == null)
            {
                _Logger.Error("Failed to get ConfigureSetting method");
                return;
            }

            // One run-only dynamic assembly and module per category holds that category's
            // per-element marker types.
            AssemblyName asmname = new AssemblyName { Name = typeof(LorveVan).Namespace + "." + name };
            AssemblyBuilder appasm = AssemblyBuilder.DefineDynamicAssembly(asmname, AssemblyBuilderAccess.Run);
            ModuleBuilder modbuilder = appasm.DefineDynamicModule(name);

            foreach (DisplayableElement element in elements)
            {
                // The ID becomes both a type name and a setting-name segment, so an element
                // without one cannot be represented.
                if (string.IsNullOrEmpty(element.ID))
                {
                    _Logger.Warn("ID for " + name + " is missing. Skip the element.");
                    continue;
                }

                // The generated type has no members; it exists only so that Status<ID> is a
                // distinct closed generic type with its own static Value. DefineType rejects a
                // name already defined in the module, so IDs must be unique within one category.
                TypeBuilder structbuilder = modbuilder.DefineType(element.ID, TypeAttributes.Public);
                Type classtype = structbuilder.CreateType();

                Type configtype = typeof(Status<>).MakeGenericType(classtype);
                PropertyInfo item = configtype.GetProperty("Value", BindingFlags.Public | BindingFlags.Static);
                if (item == null)
                {
                    _Logger.Error("Failed to get property Value from Status");
                    continue;
                }

                // Closes ConfigureSetting over Status<ID> and calls it on the plugin instance with
                // the category name, before the setting that reads Value is built.
                MethodInfo method = info.MakeGenericMethod(configtype);
                method.Invoke(Torritix.Enterprise.Client.Framework.Plugin<LorveVan>.Instance, new object[] { name });

                // For a suggestion with ID "Promo" the setting is named
                // "Suggestions.Promo.Status", and its allowed values are the
                // DisplayableElementStatus names.
                ProxySettingsItem newItem = new ProxySettingsItem(
                    new SettingsName(name + "." + element.ID + ".Status"),
                    value =>
                    {
                        // The static Value is read on every call, so the setting reflects the
                        // currently stored status rather than one captured when the item was
                        // built.
                        var config = (ConfigValue<DisplayableElementStatus>)item.GetValue(null);
                        DisplayableElementStatus status = (DisplayableElementStatus)config;
                        // Setting the value it already has succeeds without writing. Once the
                        // status is Disabled, any different value is refused with NotAllowed, so
                        // Disabled cannot be left through this setting.
                        if (status == (DisplayableElementStatus)value)
                        {
                            return SettingsChangeResult.Success(ValueSetState.Unsetable);
                        }

                        if (status == DisplayableElementStatus.Disabled)
                        {
                            return SettingsChangeResult.Fail(FailCode.NotAllowed);
                        }

                        // Writes the new status back through the same static property the getter
                        // reads.
                        config = (DisplayableElementStatus)value;
                        item.SetValue(null, config);
                        return SettingsChangeResult.Success(ValueSetState.Unsetable);
                    },
                    () =>
                    {
                        var config = (ConfigValue<DisplayableElementStatus>)item.GetValue(null);
                        return (DisplayableElementStatus)config;
                    },
                    new SettingsMetadata($"{element.ID} Status for {element.Category} plugin",
                        Enum.GetNames(typeof(DisplayableElementStatus)),
                        false,
                        false,
                        false));
                list.Add(newItem);

                // URL, Duration and Unit settings exist only when the element has a non-empty
                // value, and each is named after the property, e.g. "Urls.Home.URL". Their setter
                // accepts any value and reports success without storing it, so the getter keeps
                // returning the element's own value.
                if (!string.IsNullOrEmpty(element.URL))
                {
                    newItem = new ProxySettingsItem(
                        new SettingsName(name + "." + element.ID + "." + nameof(element.URL)),
                        value =>
                        {
                            return SettingsChangeResult.Success(ValueSetState.Unsetable);
                        },
                        () =>
                        {
                            return element.URL;
                        },
                        new SettingsMetadata($"Url for {element.ID} in {element.Category} plugin",
                            (string[])null,
                            true,
                            false,
                            false));
                    list.Add(newItem);
                }

                // Same pattern as the URL setting, named "<category>.<ID>.Duration".
                if (!string.IsNullOrEmpty(element.Duration))
                {
                    newItem = new ProxySettingsItem(
                        new SettingsName(name + "." + element.ID + "." + nameof(element.Duration)),
                        value =>
                        {
                            return SettingsChangeResult.Success(ValueSetState.Unsetable);
                        },
                        () =>
                        {
                            return element.Duration;
                        },
                        new SettingsMetadata($"{nameof(element.Duration)} for {element.ID} in {element.Category} plugin",
                            (string[])null,
                            true,
                            false,
                            false));
                    list.Add(newItem);
                }

                // Same pattern, named "<category>.<ID>.Unit".
                if (!string.IsNullOrEmpty(element.Unit))
                {
                    newItem = new ProxySettingsItem(
                        new SettingsName(name + "." + element.ID + "." + nameof(element.Unit)),
                        value =>
                        {
                            return SettingsChangeResult.Success(ValueSetState.Unsetable);
                        },
                        () =>
                        {
                            return element.Unit;
                        },
                        new SettingsMetadata($"{nameof(element.Unit)} for {element.ID} in {element.Category} plugin",
                            (string[])null,
                            true,
                            false,
                            false));
                    list.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Set only by the static constructor; elements skipped there have no entry.
        /// </summary>
        internal static ProxySettingsItem[] ProxySettingsItems { get; }
    }
}

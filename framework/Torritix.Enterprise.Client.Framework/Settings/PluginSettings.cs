using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Request;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// The settings of one plugin, published as "IContract.Name": finds the handler of a name, asks the plugin
    /// (ValueChanging / MetadataChanging: a handler that throws rejects the change) and tells it afterwards.
    /// </summary>
    public sealed class PluginSettings
    {
        private readonly SettingsName _ContractName;
        private readonly SettingsRequestHandler[] _Handlers;

        public PluginSettings(string contractName, SettingsRequestHandler[] handlers)
        {
            _ContractName = new SettingsName(contractName);
            _Handlers = handlers ?? Array.Empty<SettingsRequestHandler>();
        }

        public event EventHandler<ValueChangingEventArgs> ValueChanging;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public event EventHandler<MetadataChangingEventArgs> MetadataChanging;

        public event EventHandler<MetadataChangedEventArgs> MetadataChanged;

        public string ContractName => _ContractName.Invariant;

        /// <summary>
        /// Names are taken relative to the contract, or full ("IContract.Name").
        /// </summary>
        private SettingsName Relative(SettingsName name)
        {
            if (name.PartCount > 1 && string.Equals(name.FirstPart, _ContractName.Invariant, StringComparison.OrdinalIgnoreCase))
            {
                return new SettingsName(name.Invariant.Substring(_ContractName.Invariant.Length + 1));
            }

            return name;
        }

        private SettingsName Full(SettingsName relative) => SettingsName.Combine(_ContractName, relative.Invariant);

        private SettingsRequestHandler Find(SettingsName relative) => _Handlers.FirstOrDefault(handler => handler.Contains(relative));

        public bool Contains(SettingsName name) => Find(Relative(name)) != null;

        public object GetValue(SettingsName name)
        {
            SettingsName relative = Relative(name);
            return Find(relative)?.GetValue(relative);
        }

        public SettingsItem GetItem(SettingsName name)
        {
            SettingsName relative = Relative(name);
            SettingsRequestHandler handler = Find(relative);
            return handler == null ? null : CreateItem(handler, relative);
        }

        public IReadOnlyList<SettingsItem> GetItemList()
        {
            return _Handlers.SelectMany(handler => handler.Names.Select(name => CreateItem(handler, name))).ToList();
        }

        private SettingsItem CreateItem(SettingsRequestHandler handler, SettingsName relative)
        {
            return new SettingsItem(Full(relative), new DisplayableValue<object>(handler.GetValue(relative)), handler.GetMetadata(relative));
        }

        public Result SetValue(SettingsName name, object value)
        {
            SettingsName relative = Relative(name);
            SettingsRequestHandler handler = Find(relative);
            if (handler == null)
            {
                return new FailResult(FailCode.SettingNotFound, new DisplayableValue<string>(name.Invariant));
            }

            if (handler.GetMetadata(relative)?.IsReadOnly == true && RequestContext.IsExternal(out _))
            {
                return SettingsChangeResult.ReadOnly();
            }

            object valueFrom = handler.GetValue(relative);
            try
            {
                var changing = new ValueChangingEventArgs(Full(relative), new DisplayableValue<object>(valueFrom), value);
                ValueChanging?.Invoke(this, changing);
                if (changing.Cancel)
                {
                    return SettingsChangeResult.Cancel();
                }
            }
            catch (Exception ex)
            {
                return SettingsChangeResult.Fail(FailCode.ValidationFailed, new DisplayableValue<string>(ex.Message));
            }

            SettingsChangeResult result = handler.SetValue(relative, value);
            if (result is SuccessChangeResult)
            {
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(Full(relative), valueFrom, handler.GetValue(relative)));
            }

            return result;
        }

        public Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            SettingsName relative = Relative(name);
            SettingsRequestHandler handler = Find(relative);
            if (handler == null)
            {
                return new FailResult(FailCode.SettingNotFound, new DisplayableValue<string>(name.Invariant));
            }

            SettingsBaseItemMetadata metadataFrom = handler.GetMetadata(relative);
            try
            {
                MetadataChanging?.Invoke(this, new MetadataChangingEventArgs(Full(relative), metadataFrom, metadata));
            }
            catch (Exception ex)
            {
                return SettingsChangeResult.Fail(FailCode.ValidationFailed, new DisplayableValue<string>(ex.Message));
            }

            SettingsChangeResult result = handler.SetMetadata(relative, metadata);
            if (result is SuccessChangeResult)
            {
                MetadataChanged?.Invoke(this, new MetadataChangedEventArgs(Full(relative), metadataFrom, metadata));
            }

            return result;
        }
    }
}

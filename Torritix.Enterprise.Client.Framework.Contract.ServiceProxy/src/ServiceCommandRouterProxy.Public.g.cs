namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    internal sealed class SettingsProxy : Proxy<global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings>, global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings, global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>, global::Torritix.Enterprise.Client.Framework.Contract.IContract
    {
        private static MethodInfo _SetValue38426450;
        private static MethodInfo _SetMetadata20515029;
        private static MethodInfo _GetValue30124781;
        private static MethodInfo _GetItem11631900;
        private static MethodInfo _GetItemList56195629;
        private static MethodInfo _GetItemList38899443;
        private static MethodInfo _GetItemList44217097;
        private static MethodInfo _OnUserAction41026233;
        private static MethodInfo _GetPluginState44508523;

        public SettingsProxy(Type callerContractType, global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }
        public global::Torritix.Enterprise.Client.Framework.Contract.Result SetValue(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName name, object value)
        {
            if(_SetValue38426450 == null) _SetValue38426450 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "SetValue", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName), typeof(object) });
            var objectToManage = BeforeMethod(_SetValue38426450);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).SetValue(name, value);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public global::Torritix.Enterprise.Client.Framework.Contract.Result SetMetadata(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName name, global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsBaseItemMetadata metadata)
        {
            if(_SetMetadata20515029 == null) _SetMetadata20515029 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "SetMetadata", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName), typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsBaseItemMetadata) });
            var objectToManage = BeforeMethod(_SetMetadata20515029);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).SetMetadata(name, metadata);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public object GetValue(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName name)
        {
            if(_GetValue30124781 == null) _GetValue30124781 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "GetValue", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName) });
            var objectToManage = BeforeMethod(_GetValue30124781);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).GetValue(name);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem GetItem(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName name)
        {
            if(_GetItem11631900 == null) _GetItem11631900 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "GetItem", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName) });
            var objectToManage = BeforeMethod(_GetItem11631900);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).GetItem(name);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public IReadOnlyList<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem> GetItemList()
        {
            if(_GetItemList56195629 == null) _GetItemList56195629 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "GetItemList", new Type[] {  });
            var objectToManage = BeforeMethod(_GetItemList56195629);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).GetItemList();
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public IReadOnlyList<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem> GetItemList(string pattern)
        {
            if(_GetItemList38899443 == null) _GetItemList38899443 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "GetItemList", new Type[] { typeof(string) });
            var objectToManage = BeforeMethod(_GetItemList38899443);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).GetItemList(pattern);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public IReadOnlyList<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem> GetItemList(string pattern, global::Serialize.Linq.Nodes.ExpressionNode metadataFilter)
        {
            if(_GetItemList44217097 == null) _GetItemList44217097 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "GetItemList", new Type[] { typeof(string), typeof(global::Serialize.Linq.Nodes.ExpressionNode) });
            var objectToManage = BeforeMethod(_GetItemList44217097);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettingsDescriptor<global::Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem, global::Serialize.Linq.Nodes.ExpressionNode>)(CalleeContract)).GetItemList(pattern, metadataFilter);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if(_OnUserAction41026233 == null) _OnUserAction41026233 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            var objectToManage = BeforeMethod(_OnUserAction41026233);
            try
            {
                ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if(_GetPluginState44508523 == null) _GetPluginState44508523 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings), "GetPluginState", new Type[] {  });
            var objectToManage = BeforeMethod(_GetPluginState44508523);
            try
            {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(objectToManage);
            }
        }
    }
}

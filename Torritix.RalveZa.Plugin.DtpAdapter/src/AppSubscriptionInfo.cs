/*
 * Holds an immutable set of an app Guid, a plugin Type and a data Type, assigned once in the
 * constructor and never changed afterward.
 */
using System;

namespace RalveZa.Plugin.DtpAdapter
{
    internal class AppSubscriptionInfo
    {
        public readonly Guid AppId;
        public readonly Type PluginType;
        public readonly Type DataType;

        public AppSubscriptionInfo
            (Guid id,
            Type pType,
            Type dType)
        {
            AppId = id;
            PluginType = pType;
            DataType = dType;
        }
    }
}

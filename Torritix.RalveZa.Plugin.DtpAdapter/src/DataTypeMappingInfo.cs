/*
 * Pairs an adapter Type with a proxy Type; both readonly fields are set only by the constructor,
 * storing arguments as given.
 */
using System;

namespace RalveZa.Plugin.DtpAdapter
{
    internal class DataTypeMappingInfo
    {
        public readonly Type AdapterType;
        public readonly Type ProxyType;

        public DataTypeMappingInfo
            (Type adapter,
            Type proxy)
        {
            AdapterType = adapter;
            ProxyType = proxy;
        }
    }
}

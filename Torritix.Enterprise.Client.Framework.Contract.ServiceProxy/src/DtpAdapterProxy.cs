/*
 * Wraps an IDtpAdapter callee so that each contract call passes through the Proxy base class
 * hooks. Every method follows one sequence. On first use it looks up the matching interface method
 * and caches its MethodInfo in a static field. It passes that MethodInfo to BeforeMethod to get a
 * cookie, forwards the arguments unchanged to CalleeContract, and hands the cookie to AfterMethod
 * in a finally block. Because the caches are static, one lookup serves every instance of the
 * class, and the callee's return values and exceptions reach the caller as they are.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
    using Torritix.Enterprise.Client.Framework.Contract.Common;

    /// <summary>
    /// Implements both IDtpAdapter and IContract, so a caller holding either interface reaches the
    /// same forwarding methods; the generic argument types CalleeContract as IDtpAdapter.
    /// </summary>
    internal sealed class DtpAdapterProxy : Proxy<IDtpAdapter>, IDtpAdapter, IContract
    {
        /// <summary>
        /// Each of these static fields holds the MethodInfo for one forwarded method, one field per
        /// method. Each starts null and is filled on the first call of its method, then reused by
        /// all instances.
        /// </summary>
        private static MethodInfo _IsDtpReady5479679;
        private static MethodInfo _IsDtpInstalled18788818;
        private static MethodInfo _RequestPeriodicCollections1663021;
        private static MethodInfo _RetrievePeriodicCollectionData64922228;
        private static MethodInfo _CancelPeriodicRequests30675792;
        private static MethodInfo _RequestPeriodicCollectionsForAnalytics34577526;
        private static MethodInfo _RetrieveAnalytics65881952;
        private static MethodInfo _CancelPeriodicRequestsForAnalytics5398545;
        private static MethodInfo _CollectData63412692;
        private static MethodInfo _Subscribe40658428;
        private static MethodInfo _Unsubscribe40512676;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        /// <summary>
        /// All three arguments go straight to the Proxy base; this class adds no instance state, so
        /// the only per-instance data it uses is what the base exposes as CalleeContract.
        /// </summary>
        public DtpAdapterProxy(Type callerContractType, IDtpAdapter calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public bool IsDtpReady()

        {
            // The lookup runs only while the cache is null; if GetMethodInfo throws, the field
            // stays null and the next call tries again.
            if (_IsDtpReady5479679 == null)

            {
                // An empty Type array selects the parameterless IsDtpReady on IDtpAdapter.
                _IsDtpReady5479679 = GetMethodInfo(typeof(IDtpAdapter), "IsDtpReady", Array.Empty<Type>());
            }

            // BeforeMethod is outside the try, so if it throws, the callee is never called and no
            // AfterMethod runs for that call.
            var cookie = BeforeMethod(_IsDtpReady5479679);
            try

            {
                // The callee's bool is computed first; the finally block then runs AfterMethod
                // before the value reaches the caller.
                return CalleeContract.IsDtpReady();
            }
            finally

            {
                // Runs whether the callee returns or throws, so each BeforeMethod that succeeded
                // is paired with exactly one AfterMethod.
                AfterMethod(cookie);
            }
        }

        public bool IsDtpInstalled()

        {
            if (_IsDtpInstalled18788818 == null)

            {
                // Same guard, lookup and hook sequence as IsDtpReady, with its own cache field.
                _IsDtpInstalled18788818 = GetMethodInfo(typeof(IDtpAdapter), "IsDtpInstalled", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_IsDtpInstalled18788818);
            try

            {
                return CalleeContract.IsDtpInstalled();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool RequestPeriodicCollections(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs)

        {
            if (_RequestPeriodicCollections1663021 == null)

            {
                // The Type array must list Guid, List<Type>, TimeSpan and uint in the interface's
                // order; if that signature changes, this array has to change with it to name the
                // same method.
                _RequestPeriodicCollections1663021 = GetMethodInfo(typeof(IDtpAdapter), "RequestPeriodicCollections", new Type[] { typeof(Guid), typeof(List<Type>), typeof(TimeSpan), typeof(uint) });
            }

            var cookie = BeforeMethod(_RequestPeriodicCollections1663021);
            try

            {
                // All four arguments, the list reference included, are passed on without checks,
                // so a null or empty list reaches the callee unchanged.
                return CalleeContract.RequestPeriodicCollections(appId, datatypeTypes, requestDuration, intervalInSecs);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public List<StampedDatatypeItem> RetrievePeriodicCollectionData(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime)

        {
            if (_RetrievePeriodicCollectionData64922228 == null)

            {
                // The first parameter is a single Type despite its plural name, so the array
                // starts with typeof(Type), followed by the two DateTimeOffset bounds.
                _RetrievePeriodicCollectionData64922228 = GetMethodInfo(typeof(IDtpAdapter), "RetrievePeriodicCollectionData", new Type[] { typeof(Type), typeof(DateTimeOffset), typeof(DateTimeOffset) });
            }

            var cookie = BeforeMethod(_RetrievePeriodicCollectionData64922228);
            try

            {
                // The list comes straight from the callee; the proxy neither filters nor inspects
                // it.
                return CalleeContract.RetrievePeriodicCollectionData(datatypeTypes, fromTime, toTime);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public void CancelPeriodicRequests(Guid appId, List<Type> datatypeTypes)

        {
            if (_CancelPeriodicRequests30675792 == null)

            {
                _CancelPeriodicRequests30675792 = GetMethodInfo(typeof(IDtpAdapter), "CancelPeriodicRequests", new Type[] { typeof(Guid), typeof(List<Type>) });
            }

            var cookie = BeforeMethod(_CancelPeriodicRequests30675792);
            try

            {
                // A void call, so there is no result to hand back, but the finally block still
                // runs AfterMethod.
                CalleeContract.CancelPeriodicRequests(appId, datatypeTypes);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool RequestPeriodicCollectionsForAnalytics(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs)

        {
            if (_RequestPeriodicCollectionsForAnalytics34577526 == null)

            {
                // Same parameter types as RequestPeriodicCollections; only the name string tells
                // the two lookups apart.
                _RequestPeriodicCollectionsForAnalytics34577526 = GetMethodInfo(typeof(IDtpAdapter), "RequestPeriodicCollectionsForAnalytics", new Type[] { typeof(Guid), typeof(List<Type>), typeof(TimeSpan), typeof(uint) });
            }

            var cookie = BeforeMethod(_RequestPeriodicCollectionsForAnalytics34577526);
            try

            {
                return CalleeContract.RequestPeriodicCollectionsForAnalytics(appId, datatypeTypes, requestDuration, intervalInSecs);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public List<StampedDatatypeItem> RetrieveAnalytics(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime)

        {
            if (_RetrieveAnalytics65881952 == null)

            {
                // Differs from RetrievePeriodicCollectionData only in the method name looked up
                // and called.
                _RetrieveAnalytics65881952 = GetMethodInfo(typeof(IDtpAdapter), "RetrieveAnalytics", new Type[] { typeof(Type), typeof(DateTimeOffset), typeof(DateTimeOffset) });
            }

            var cookie = BeforeMethod(_RetrieveAnalytics65881952);
            try

            {
                return CalleeContract.RetrieveAnalytics(datatypeTypes, fromTime, toTime);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public void CancelPeriodicRequestsForAnalytics(Guid appId, List<Type> datatypeTypes)

        {
            if (_CancelPeriodicRequestsForAnalytics5398545 == null)

            {
                _CancelPeriodicRequestsForAnalytics5398545 = GetMethodInfo(typeof(IDtpAdapter), "CancelPeriodicRequestsForAnalytics", new Type[] { typeof(Guid), typeof(List<Type>) });
            }

            var cookie = BeforeMethod(_CancelPeriodicRequestsForAnalytics5398545);
            try

            {
                // No result here either; exceptions from the callee propagate after AfterMethod
                // runs.
                CalleeContract.CancelPeriodicRequestsForAnalytics(appId, datatypeTypes);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public List<StampedDatatypeItem> CollectData(Type datatypeTypes)

        {
            if (_CollectData63412692 == null)

            {
                // The single-entry array matches CollectData's one Type parameter.
                _CollectData63412692 = GetMethodInfo(typeof(IDtpAdapter), "CollectData", new Type[] { typeof(Type) });
            }

            var cookie = BeforeMethod(_CollectData63412692);
            try

            {
                return CalleeContract.CollectData(datatypeTypes);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool Subscribe(Guid appId, Type pluginType, List<Type> datatypeTypes)

        {
            if (_Subscribe40658428 == null)

            {
                // Subscribe is the only adapter method here taking both a plugin Type and a
                // datatype list, so its array has three entries: Guid, Type, List<Type>.
                _Subscribe40658428 = GetMethodInfo(typeof(IDtpAdapter), "Subscribe", new Type[] { typeof(Guid), typeof(Type), typeof(List<Type>) });
            }

            var cookie = BeforeMethod(_Subscribe40658428);
            try

            {
                return CalleeContract.Subscribe(appId, pluginType, datatypeTypes);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public bool Unsubscribe(Guid appId, List<Type> datatypeTypes)

        {
            if (_Unsubscribe40512676 == null)

            {
                // Unsubscribe takes no plugin Type, so its array has only Guid and List<Type>.
                _Unsubscribe40512676 = GetMethodInfo(typeof(IDtpAdapter), "Unsubscribe", new Type[] { typeof(Guid), typeof(List<Type>) });
            }

            var cookie = BeforeMethod(_Unsubscribe40512676);
            try

            {
                return CalleeContract.Unsubscribe(appId, datatypeTypes);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public void OnUserAction(ActionInfo actionInfo)

        {
            if (_OnUserAction27090548 == null)

            {
                // Resolved against IDtpAdapter rather than IContract, so BeforeMethod receives the
                // method as reached through the adapter contract.
                _OnUserAction27090548 = GetMethodInfo(typeof(IDtpAdapter), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            var cookie = BeforeMethod(_OnUserAction27090548);
            try

            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally

            {
                // Also runs if the IContract cast above throws InvalidCastException because the
                // callee does not implement that interface, since the cast sits inside the try.
                AfterMethod(cookie);
            }
        }

        public PluginStateInfo GetPluginState()

        {
            if (_GetPluginState48239842 == null)

            {
                _GetPluginState48239842 = GetMethodInfo(typeof(IDtpAdapter), "GetPluginState", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetPluginState48239842);
            try

            {
                // Reached through the same IContract cast as OnUserAction; the PluginStateInfo is
                // returned exactly as the callee gives it.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }
    }
}

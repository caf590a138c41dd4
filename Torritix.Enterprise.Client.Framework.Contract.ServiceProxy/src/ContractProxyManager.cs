/*
 * Finds the proxy classes compiled into this assembly, maps each contract interface to its proxy
 * class and creates wrapped instances on request. The static constructor scans the executing
 * assembly once and fills the map. On the first request for a contract, CreateProxy compiles a
 * constructor call for its proxy and caches that delegate per contract type, so later calls skip
 * reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    public static class ContractProxyManager
    {
        private static readonly List<ProxyInfo> _ProxyInfoList;
        private static readonly Dictionary<Type, Type> _ContractProxyMap;
        private static readonly ConcurrentDictionary<Type, CreateProxyHandler> _CreateProxyMap;

        static ContractProxyManager()
        {
            _ProxyInfoList = Assembly.GetExecutingAssembly().GetTypes()
                .Where(item =>
                {
                    // IsNotPublic is false for nested types, so only top-level non-public sealed
                    // classes are candidates.
                    if (item.IsNotPublic && item.IsSealed)
                    {
                        Type baseType = item.BaseType;
                        // The direct base must be a closed Proxy<X>; a class that derives from
                        // another proxy subclass is skipped.
                        if (baseType != null
                            && baseType.IsGenericType
                            && baseType.GetGenericTypeDefinition() == typeof(Proxy<>))
                        {
                            var genericArgumentTypeArray = baseType.GetGenericArguments();
                            if (genericArgumentTypeArray.Length == 1)
                            {
                                var contractType = genericArgumentTypeArray[0];
                                if (contractType.IsInterface)
                                {
                                    // GetInterfaces includes inherited interfaces, so X may extend
                                    // IContract indirectly. Proxy<IContract> itself is rejected,
                                    // since an interface does not list itself.
                                    return contractType.GetInterfaces().Any(subItem => subItem == typeof(IContract))
                                        ? true : false;
                                }
                            }
                        }
                    }
                    return false;
                })
                .Select(item =>
                {
                    var genericArgumentTypeArray = item.BaseType.GetGenericArguments();
                    var contractType = genericArgumentTypeArray[0];

                    return new ProxyInfo
                    {
                        ContractType = contractType,
                        ProxyType = item
                    };
                })
                .ToList();

            // ToDictionary throws on a duplicate key, so two proxy classes for one contract make
            // this type's initializer fail.
            _ContractProxyMap = _ProxyInfoList.ToDictionary(item => item.ContractType, item => item.ProxyType);

            _CreateProxyMap = new ConcurrentDictionary<Type, CreateProxyHandler>();
        }

        public static T CreateProxy<T>(Type callerContractType, T calleeContract, Action<Type> activateCallee) where T : IContract
        {
            // The cast holds when the proxy class also implements T, as each proxy here does.
            return (T)CreateProxy(typeof(T), callerContractType, calleeContract, activateCallee);
        }

        public static IContract CreateProxy(Type contractType, Type callerContractType, IContract calleeContract, Action<Type> activateCallee)
        {
            CreateProxyHandler createProxy;
            if (!_CreateProxyMap.TryGetValue(contractType, out createProxy))
            {
                Type proxyType;
                if (_ContractProxyMap.TryGetValue(contractType, out proxyType))
                {
                    // GetConstructor finds only a public instance constructor with exactly (Type,
                    // contract interface, Action<Type>), for example (Type, ITelemetry,
                    // Action<Type>) for TelemetryProxy.
                    var ci = proxyType.GetConstructor(new[] { typeof(Type), contractType, typeof(Action<Type>) });
                    if (ci != null)
                    {
                        ParameterExpression calleeType = Expression.Parameter(typeof(Type), "CallerContractType");
                        ParameterExpression calleeContractService = Expression.Parameter(typeof(IContract), "CalleeContract");
                        ParameterExpression calleeActivate = Expression.Parameter(typeof(Action<Type>), "ActivateCallee");
                        // Compiles the equivalent of (caller, callee, activate) => (IContract)new
                        // ProxyType(caller, (Contract)callee, activate). A callee that does not
                        // implement the contract fails with InvalidCastException when the delegate
                        // runs, while a null callee passes through. If two threads race, TryAdd
                        // keeps the first delegate, yet each caller still uses the one it
                        // compiled.
                        _CreateProxyMap.TryAdd(contractType, createProxy = Expression.Lambda<CreateProxyHandler>(Expression.Convert(Expression.New(ci, calleeType, Expression.Convert(calleeContractService, contractType), calleeActivate), typeof(IContract)), calleeType, calleeContractService, calleeActivate).Compile());
                    }
                    else
                    {
                        throw new InvalidProxyException("Contract proxy must implement a constructor with caller contract type, callee contract and activate callee delegate arguments");
                    }
                }
                else
                {
                    throw new ProxyNotFoundException("Unable to find a proxy for \"" + contractType.Name + "\" contract name");
                }
            }

            return (IContract)createProxy(callerContractType, calleeContract, activateCallee);
        }

        private delegate object CreateProxyHandler(Type callerContractType, IContract calleeContract, Action<Type> activateCallee);

        private sealed class ProxyInfo
        {
            public Type ContractType { get; set; }
            public Type ProxyType { get; set; }
        }
    }
}

/*
 * Creates client-side proxies for contract interfaces. On first use of the class, the executing
 * assembly is scanned once for non-public sealed classes whose direct base is Proxy<T>, with T an
 * interface inheriting IContract, and each contract interface is mapped to its proxy class.
 * CreateProxy turns a mapped proxy's constructor into a compiled delegate on first request and
 * caches it per contract type, so reflection and compilation run once per contract.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    /// <summary>
    /// Thrown by CreateProxy when the requested type has no entry in the discovered
    /// contract-to-proxy map.
    /// </summary>
    public class ProxyNotFoundException : Exception
    {
        public ProxyNotFoundException()
        { }

        public ProxyNotFoundException(string message) : base(message)
        { }

        public ProxyNotFoundException(string message, Exception innerException) : base(message, innerException)
        { }
    }

    /// <summary>
    /// Thrown by CreateProxy when a proxy class is found but has no public constructor taking
    /// exactly ClientInfo and ICommandRouter.
    /// </summary>
    public class InvalidProxyException : Exception
    {
        public InvalidProxyException()
        { }

        public InvalidProxyException(string message) : base(message)
        { }

        public InvalidProxyException(string message, Exception innerException) : base(message, innerException)
        { }
    }

    public static class ContractProxyManager
    {
        /// <summary>
        /// T must be the contract interface itself, for example IPowerManagement; any other
        /// interface has no map entry and raises ProxyNotFoundException.
        /// </summary>
        public static T CreateProxy<T>(ClientInfo clientInfo, ICommandRouter commandRouter) where T : IContract
        {
            return (T)CreateProxy(typeof(T), clientInfo, commandRouter);
        }

        public static IContract CreateProxy(Type contractType, ClientInfo clientInfo, ICommandRouter commandRouter)
        {
            // Concurrent first calls may both compile a delegate; TryAdd keeps the first, and a
            // losing thread still uses its own equivalent delegate.
            if (!_CreateProxyMap.TryGetValue(contractType, out CreateProxyHandler proxyHandler))
            {
                if (_ContractProxyMap.TryGetValue(contractType, out Type proxyType))
                {
                    // Parameter types must match in this exact order; a constructor taking
                    // (ICommandRouter, ClientInfo) is not found.
                    ConstructorInfo proxyConstructor = proxyType.GetConstructor(new Type[] { typeof(ClientInfo), typeof(ICommandRouter) });
                    if (proxyConstructor != null)
                    {
                        ParameterExpression clientInfoExpression = Expression.Parameter(typeof(ClientInfo), "ClientInfo");
                        ParameterExpression commandRouterExpression = Expression.Parameter(typeof(ICommandRouter), "ICommandRouter");
                        // The compiled lambda is equivalent to (c, r) => (IContract)new
                        // ProxyType(c, r).
                        _CreateProxyMap.TryAdd(contractType, proxyHandler = Expression.Lambda<CreateProxyHandler>(Expression.Convert(Expression.New(proxyConstructor, clientInfoExpression, commandRouterExpression), typeof(IContract)), clientInfoExpression, commandRouterExpression).Compile());
                    }
                    else
                    {
                        throw new InvalidProxyException($"Contract proxy must implement a constructor with {nameof(ClientInfo)} and {nameof(ICommandRouter)} arguments");
                    }
                }
                else
                {
                    throw new ProxyNotFoundException($"Unable to find a proxy for \"{contractType.Name}\" contract name");
                }
            }
            return (IContract)proxyHandler(clientInfo, commandRouter);
        }

        #region Private types
        private sealed class ProxyInfo
        {
            public Type ContractType { get; set; }
            public Type ProxyType { get; set; }
        }

        private delegate object CreateProxyHandler(ClientInfo clientInfo, ICommandRouter commandRouter);
        #endregion

        #region Static members
        /// <summary>
        /// Only the immediate BaseType is checked, so deeper subclasses are skipped. GetInterfaces
        /// returns inherited interfaces, so IContract itself never matches as a contract.
        /// </summary>
        private static readonly List<ProxyInfo> _ProxyInfoList =
            (from item in Assembly.GetExecutingAssembly().GetTypes()
             where
                item.IsNotPublic &&
                item.IsSealed &&
                item.BaseType is var baseType &&
                baseType != null &&
                baseType.IsGenericType &&
                baseType.GetGenericTypeDefinition() == typeof(Proxy<>) &&
                baseType.GetGenericArguments() is var genericArgumentTypes &&
                genericArgumentTypes.Length == 1 &&
                genericArgumentTypes[0] is var contractType &&
                contractType.IsInterface &&
                contractType.GetInterfaces().Any(subItem => subItem == typeof(IContract))
             select new ProxyInfo()
            {
                ContractType = item.BaseType.GetGenericArguments()[0],
                ProxyType = item
            }).ToList();

        /// <summary>
        /// Must stay below _ProxyInfoList, since static initializers run in textual order.
        /// ToDictionary throws on a duplicate contract, which fails type initialization.
        /// </summary>
        private static readonly Dictionary<Type, Type> _ContractProxyMap = _ProxyInfoList.ToDictionary(item => item.ContractType, item => item.ProxyType);
        /// <summary>
        /// Filled lazily by CreateProxy and shared by all callers, hence concurrent.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, CreateProxyHandler> _CreateProxyMap = new ConcurrentDictionary<Type, CreateProxyHandler>();
        #endregion
    }
}

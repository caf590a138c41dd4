/*
 * Base for the contract proxies. Each proxy method resolves its MethodInfo with GetMethodInfo,
 * calls BeforeMethod, forwards the call to the wrapped callee and passes the returned state to
 * AfterMethod in a finally block. BeforeMethod activates the callee for contract-specific methods
 * and opens a request context tagged with the caller's contract type; AfterMethod disposes that
 * context.
 */
using System;
using System.Linq;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Request;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal class Proxy<TInterface> : IContractProxy where TInterface : IContract
    {
        private readonly Type _CallerContractType;
        private readonly Action<Type> _ActivateCallee;

        protected TInterface CalleeContract { get; }

        protected Proxy(Type callerContractType, TInterface calleeContract, Action<Type> activateCallee)
        {
            _CallerContractType = callerContractType;
            _ActivateCallee = activateCallee;
            CalleeContract = calleeContract;
        }

        protected object BeforeMethod(MethodInfo methodInfo)
        {
            //For IContract method invocation no activation is needed
            if (methodInfo.DeclaringType != typeof(IContract))
            {
                _ActivateCallee(typeof(TInterface));
            }

            return RequestContext.Create(_CallerContractType);
        }

        protected void AfterMethod(object state)
        {
            var disposable = state as IDisposable;
            // Nothing happens when the state is null or not disposable.
            disposable?.Dispose();
        }

        protected MethodInfo GetMethodInfo(Type contractType, string methodName, params Type[] parameterTypeArray)
        {
            // The contract itself is searched first, then its inherited interfaces, because
            // GetMethod on an interface does not look into its base interfaces. Parameter types
            // must match exactly.
            var methodInfo = Enumerable.Repeat(contractType, 1)
                .Concat(contractType.GetInterfaces())
                .Select(item => item.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, parameterTypeArray, null))
                .FirstOrDefault(item => item != null);
            if (methodInfo == null)
            {
                throw new ArgumentException("Unable to find \"" + methodName + "\" with the particular signature for \"" + contractType.Name + "\"");
            }

            return methodInfo;
        }

        bool IContractProxy.CalleeExists => CalleeContract != null;
    }
}

/*
 * Wraps an ITest service, forwarding each of its members to the callee inside a request context.
 * Every method follows one sequence: resolve its MethodInfo once into a static field, call
 * BeforeMethod, invoke the same member on CalleeContract with the arguments unchanged, and call
 * AfterMethod from finally. The proxy never inspects argument values; it only controls activation
 * of the callee and the lifetime of the context around each call.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Test;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class TestProxy : Proxy<ITest>, ITest
    {
        /// <summary>
        /// ContractProxyManager requires this public (Type, ITest, Action&lt;Type&gt;) constructor;
        /// removing or changing it makes CreateProxy throw InvalidProxyException for ITest.
        /// </summary>
        public TestProxy(Type callerContractType, ITest calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        private static MethodInfo _TakeArguments33500465;
        public void TakeArguments(Guid id, int intValue, string stringValue, string anotherString, SimpleData simpleData, SimpleData anotherData)
        {
            if (_TakeArguments33500465 == null)
            {
                // The six types must appear in the interface's parameter order: (Guid, int,
                // string, string, SimpleData, SimpleData). A swapped or missing type makes
                // GetMethodInfo throw ArgumentException on every call, since the field stays null.
                _TakeArguments33500465 = GetMethodInfo(typeof(ITest), "TakeArguments", typeof(Guid), typeof(int), typeof(string), typeof(string), typeof(SimpleData), typeof(SimpleData));
            }

            // The returned state is the request context created for the caller's contract type; it
            // lives only until the finally block below.
            var state = BeforeMethod(_TakeArguments33500465);
            try
            {
                // Arguments pass through unchanged, including nulls for the string and SimpleData
                // parameters.
                CalleeContract.TakeArguments(id, intValue, stringValue, anotherString, simpleData, anotherData);
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _TakeArgumentsWithResult22650170;
        public long TakeArgumentsWithResult(double doubleValue)
        {
            if (_TakeArgumentsWithResult22650170 == null)
            {
                _TakeArgumentsWithResult22650170 = GetMethodInfo(typeof(ITest), "TakeArgumentsWithResult", typeof(double));
            }

            var state = BeforeMethod(_TakeArgumentsWithResult22650170);
            try
            {
                // The long result is evaluated before finally runs, so the context is disposed
                // before the value reaches the caller.
                return CalleeContract.TakeArgumentsWithResult(doubleValue);
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _ReportPluginInvocationError4883512;
        public void ReportPluginInvocationError()
        {
            if (_ReportPluginInvocationError4883512 == null)
            {
                // No parameter types are passed, so only a parameterless overload matches.
                _ReportPluginInvocationError4883512 = GetMethodInfo(typeof(ITest), "ReportPluginInvocationError");
            }

            // Activation runs here on every call, not just the first, since BeforeMethod itself
            // does not track whether the callee is already active.
            var state = BeforeMethod(_ReportPluginInvocationError4883512);
            try
            {
                // If the callee throws, the exception propagates to the caller after AfterMethod
                // has disposed the context.
                CalleeContract.ReportPluginInvocationError();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _ReportBlockedState54659014;
        public void ReportBlockedState()
        {
            if (_ReportBlockedState54659014 == null)
            {
                _ReportBlockedState54659014 = GetMethodInfo(typeof(ITest), "ReportBlockedState");
            }

            var state = BeforeMethod(_ReportBlockedState54659014);
            try
            {
                CalleeContract.ReportBlockedState();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _ReportSoftDependencyFailureState62247688;
        public void ReportSoftDependencyFailureState()
        {
            if (_ReportSoftDependencyFailureState62247688 == null)
            {
                _ReportSoftDependencyFailureState62247688 = GetMethodInfo(typeof(ITest), "ReportSoftDependencyFailureState");
            }

            var state = BeforeMethod(_ReportSoftDependencyFailureState62247688);
            try
            {
                // Each Report method is wrapped the same way; the proxy does not catch or
                // translate the callee's exceptions.
                CalleeContract.ReportSoftDependencyFailureState();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _ReportHardDependencyFailureState23626599;
        public void ReportHardDependencyFailureState()
        {
            if (_ReportHardDependencyFailureState23626599 == null)
            {
                _ReportHardDependencyFailureState23626599 = GetMethodInfo(typeof(ITest), "ReportHardDependencyFailureState");
            }

            var state = BeforeMethod(_ReportHardDependencyFailureState23626599);
            try
            {
                CalleeContract.ReportHardDependencyFailureState();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _NotifyOthers24184664;
        public void NotifyOthers()
        {
            if (_NotifyOthers24184664 == null)
            {
                // Each method has its own static cache field, so a MethodInfo resolved by one
                // proxy instance is reused by all later TestProxy instances.
                _NotifyOthers24184664 = GetMethodInfo(typeof(ITest), "NotifyOthers");
            }

            var state = BeforeMethod(_NotifyOthers24184664);
            try
            {
                CalleeContract.NotifyOthers();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _NotifyOtherOne17473301;
        public void NotifyOtherOne()
        {
            if (_NotifyOtherOne17473301 == null)
            {
                _NotifyOtherOne17473301 = GetMethodInfo(typeof(ITest), "NotifyOtherOne");
            }

            var state = BeforeMethod(_NotifyOtherOne17473301);
            try
            {
                CalleeContract.NotifyOtherOne();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _NotifySome32943969;
        public void NotifySome()
        {
            if (_NotifySome32943969 == null)
            {
                _NotifySome32943969 = GetMethodInfo(typeof(ITest), "NotifySome");
            }

            var state = BeforeMethod(_NotifySome32943969);
            try
            {
                CalleeContract.NotifySome();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _SendMessage42341959;
        public void SendMessage()
        {
            if (_SendMessage42341959 == null)
            {
                _SendMessage42341959 = GetMethodInfo(typeof(ITest), "SendMessage");
            }

            var state = BeforeMethod(_SendMessage42341959);
            try
            {
                CalleeContract.SendMessage();
            }
            finally
            {
                AfterMethod(state);
            }
        }

		#region IContract methods

		/// <summary>
		/// This field name repeats in each proxy class, but static fields belong to their own
		/// class, so the caches do not collide.
		/// </summary>
		private static MethodInfo _OnUserAction41026233;
        public void OnUserAction(ActionInfo actionInfo)
		{
            if (_OnUserAction41026233 == null)
            {
                // If this name is declared only on a base interface, the lookup on ITest itself
                // finds nothing and the search continues into ITest's inherited interfaces.
                _OnUserAction41026233 = GetMethodInfo(typeof(ITest), "OnUserAction", typeof(ActionInfo));
            }

            // When the resolved method's declaring type is IContract, no activation runs and only
            // the request context is created.
            var state = BeforeMethod(_OnUserAction41026233);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(state);
            }
        }
		private static MethodInfo _GetPluginState44508523;
        public PluginStateInfo GetPluginState()
		{
            if (_GetPluginState44508523 == null)
            {
                _GetPluginState44508523 = GetMethodInfo(typeof(ITest), "GetPluginState");
            }

            var state = BeforeMethod(_GetPluginState44508523);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(state);
            }
        }


		#endregion
    }
}

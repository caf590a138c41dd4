/*
 * Wraps an ITelemetry service so that each call runs inside the base class's request context. Each
 * method is looked up once and cached in a static field. BeforeMethod then activates the callee
 * and opens the context, the call is forwarded, and AfterMethod closes the context even when the
 * callee throws. ContractProxyManager finds this class by its sealed, internal Proxy<ITelemetry>
 * shape and builds it through the constructor below.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class TelemetryProxy : Proxy<ITelemetry>, ITelemetry
    {
        /// <summary>
        /// The signature must stay (Type, ITelemetry, Action&lt;Type&gt;) for ContractProxyManager
        /// to find it.
        /// </summary>
        public TelemetryProxy(Type callerContractType, ITelemetry calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        private static MethodInfo _Send48764895;
        public bool Send(Event @event)
        {
            // The static cache is filled without a lock; a race only repeats the reflection
            // lookup.
            if (_Send48764895 == null)
            {
                _Send48764895 = GetMethodInfo(typeof(ITelemetry), "Send", typeof(Event));
            }

            // BeforeMethod sits outside the try, so if activation or context creation throws, the
            // callee is not called and AfterMethod does not run.
            var state = BeforeMethod(_Send48764895);
            try
            {
                // The return value is held while finally disposes the context, then handed to the
                // caller.
                return CalleeContract.Send(@event);
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _SendOneTimePingEvent32687053;
        public bool SendOneTimePingEvent()
        {
            if (_SendOneTimePingEvent32687053 == null)
            {
                _SendOneTimePingEvent32687053 = GetMethodInfo(typeof(ITelemetry), "SendOneTimePingEvent");
            }

            var state = BeforeMethod(_SendOneTimePingEvent32687053);
            try
            {
                return CalleeContract.SendOneTimePingEvent();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _SendHeartbeatEvent30286069;
        public bool SendHeartbeatEvent()
        {
            if (_SendHeartbeatEvent30286069 == null)
            {
                _SendHeartbeatEvent30286069 = GetMethodInfo(typeof(ITelemetry), "SendHeartbeatEvent");
            }

            var state = BeforeMethod(_SendHeartbeatEvent30286069);
            try
            {
                return CalleeContract.SendHeartbeatEvent();
            }
            finally
            {
                AfterMethod(state);
            }
        }

		#region IContract methods

		/// <summary>
		/// Resolved through ITelemetry's base interfaces; if the method is declared on IContract,
		/// BeforeMethod skips activating the callee.
		/// </summary>
		private static MethodInfo _OnUserAction41026233;
        public void OnUserAction(ActionInfo actionInfo)
		{
            if (_OnUserAction41026233 == null)
            {
                _OnUserAction41026233 = GetMethodInfo(typeof(ITelemetry), "OnUserAction", typeof(ActionInfo));
            }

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
                _GetPluginState44508523 = GetMethodInfo(typeof(ITelemetry), "GetPluginState");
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

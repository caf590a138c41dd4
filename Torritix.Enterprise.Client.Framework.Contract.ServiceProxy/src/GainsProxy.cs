/*
 * Wraps an IGains callee so that sending gains entries, querying them and reading summary values
 * all pass through the Proxy base hooks. Each method caches the interface MethodInfo in a static
 * field on first use and calls BeforeMethod with it. It then forwards its arguments to
 * CalleeContract unchanged and calls AfterMethod in a finally block. Query filters arrive as
 * Serialize.Linq ExpressionNode trees and are handed on as they are, with the callee doing any
 * evaluation. Results and exceptions from the callee flow back to the caller untouched.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.Common;
    using Torritix.Enterprise.Client.Framework.Contract.Gains;
    using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
    using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
    using Serialize.Linq.Nodes;

    internal sealed class GainsProxy : Proxy<IGains>, IGains, IContract
    {
        /// <summary>
        /// One static cache per forwarded method; each stays null until its method is first called,
        /// and a failed lookup leaves it null for a retry.
        /// </summary>
        private static MethodInfo _SendGainsData46557384;
        private static MethodInfo _Select62613188;
        private static MethodInfo _SelectGainsDataEntry29665895;
        private static MethodInfo _GetCumulativeGains33298146;
        private static MethodInfo _GetInstallationDate31232818;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        public GainsProxy(Type callerContractType, IGains calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void SendGainsData(GainsDataEntry gainsData)

        {
            if (_SendGainsData46557384 == null)

            {
                // The single GainsDataEntry parameter fixes the lookup array; the entry object
                // itself is forwarded without checks.
                _SendGainsData46557384 = GetMethodInfo(typeof(IGains), "SendGainsData", new Type[] { typeof(GainsDataEntry) });
            }

            var cookie = BeforeMethod(_SendGainsData46557384);
            try

            {
                CalleeContract.SendGainsData(gainsData);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public List<GainsResultItem> Select(ExpressionNode filter)

        {
            if (_Select62613188 == null)

            {
                // ExpressionNode is a serialized expression tree; the proxy neither deserializes
                // nor evaluates it, so an invalid or null filter only fails inside the callee.
                _Select62613188 = GetMethodInfo(typeof(IGains), "Select", new Type[] { typeof(ExpressionNode) });
            }

            var cookie = BeforeMethod(_Select62613188);
            try

            {
                // The result list comes straight from the callee.
                return CalleeContract.Select(filter);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public List<GainsDataEntry> SelectGainsDataEntry(ExpressionNode filter)

        {
            if (_SelectGainsDataEntry29665895 == null)

            {
                // Same ExpressionNode parameter as Select; only the method name separates the two
                // lookups, and this one yields GainsDataEntry items rather than GainsResultItem.
                _SelectGainsDataEntry29665895 = GetMethodInfo(typeof(IGains), "SelectGainsDataEntry", new Type[] { typeof(ExpressionNode) });
            }

            var cookie = BeforeMethod(_SelectGainsDataEntry29665895);
            try

            {
                return CalleeContract.SelectGainsDataEntry(filter);
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public List<GainsResultItem> GetCumulativeGains()

        {
            if (_GetCumulativeGains33298146 == null)

            {
                // Parameterless, hence the empty Type array.
                _GetCumulativeGains33298146 = GetMethodInfo(typeof(IGains), "GetCumulativeGains", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetCumulativeGains33298146);
            try

            {
                return CalleeContract.GetCumulativeGains();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }

        public DateTime GetInstallationDate()

        {
            if (_GetInstallationDate31232818 == null)

            {
                _GetInstallationDate31232818 = GetMethodInfo(typeof(IGains), "GetInstallationDate", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetInstallationDate31232818);
            try

            {
                // The DateTime is returned as the callee produced it; the proxy applies no
                // time-zone or kind conversion.
                return CalleeContract.GetInstallationDate();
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
                // Resolved on IGains, so the hooks see OnUserAction as a member reached through
                // that contract type.
                _OnUserAction27090548 = GetMethodInfo(typeof(IGains), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            var cookie = BeforeMethod(_OnUserAction27090548);
            try

            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally

            {
                // Also runs if the IContract cast inside the try throws.
                AfterMethod(cookie);
            }
        }

        public PluginStateInfo GetPluginState()

        {
            if (_GetPluginState48239842 == null)

            {
                _GetPluginState48239842 = GetMethodInfo(typeof(IGains), "GetPluginState", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetPluginState48239842);
            try

            {
                // Returned unchanged after the finally block runs AfterMethod.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }
    }
}

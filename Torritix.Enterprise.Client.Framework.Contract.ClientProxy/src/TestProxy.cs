/*
 * Implements ITest by forwarding each call to the command router under its method name. Most
 * members are void and send no arguments, while two pass typed values and one expects a result.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Test;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class TestProxy : Proxy<ITest>, ITest
    {
        public TestProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public void TakeArguments(Guid id, int intValue, string stringValue, string anotherString, SimpleData simpleData, SimpleData anotherData)
        {
            // Six elements in parameter order. The Guid and int are boxed, and both SimpleData
            // objects are sent as given, null allowed.
            Execute(nameof(TakeArguments), id, intValue, stringValue, anotherString, simpleData, anotherData);
        }

        public long TakeArgumentsWithResult(double doubleValue)
        {
            // The router must hand back a boxed long; a boxed int of the same value fails the
            // unboxing cast.
            return Execute<long>(nameof(TakeArgumentsWithResult), doubleValue);
        }

        public void ReportPluginInvocationError()
        {
            // Like the other parameterless void members below, sends an empty argument array and
            // ignores the result.
            Execute(nameof(ReportPluginInvocationError));
        }

        public void ReportBlockedState()
        {
            Execute(nameof(ReportBlockedState));
        }

        public void ReportSoftDependencyFailureState()
        {
            Execute(nameof(ReportSoftDependencyFailureState));
        }

        public void ReportHardDependencyFailureState()
        {
            Execute(nameof(ReportHardDependencyFailureState));
        }

        public void NotifyOthers()
        {
            Execute(nameof(NotifyOthers));
        }

        public void NotifyOtherOne()
        {
            Execute(nameof(NotifyOtherOne));
        }

        public void NotifySome()
        {
            Execute(nameof(NotifySome));
        }

        public void SendMessage()
        {
            Execute(nameof(SendMessage));
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute(nameof(OnUserAction), actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>(nameof(GetPluginState));
        }
    }
}

using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Test
{
    public interface ITest : IContract
    {
        void TakeArguments(Guid id, int intValue, string stringValue, string anotherString, SimpleData simpleData, SimpleData anotherData);
        long TakeArgumentsWithResult(double doubleValue);
        void ReportPluginInvocationError();
        void ReportBlockedState();
        void ReportSoftDependencyFailureState();
        void ReportHardDependencyFailureState();
        void NotifyOthers();
        void NotifyOtherOne();
        void NotifySome();
        void SendMessage();
    }

    public class SimpleData
    {
    }
}

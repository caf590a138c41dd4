using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Gains
{
    public interface IGains : IContract
    {
        void SendGainsData(Torritix.Enterprise.Client.Framework.Contract.Gains.Entry.GainsDataEntry gainsData);
        List<Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem.GainsResultItem> Select(ExpressionNode filter);
        List<Torritix.Enterprise.Client.Framework.Contract.Gains.Entry.GainsDataEntry> SelectGainsDataEntry(ExpressionNode filter);
        List<Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem.GainsResultItem> GetCumulativeGains();
        DateTime GetInstallationDate();
    }
}

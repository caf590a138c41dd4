/*
 * Holds the request handler and the optional log used by all executor methods. The constructor
 * fills the static alert and analysis type maps, which all instances share and which are filled
 * only on first construction.
 */
namespace Torritix.RENLABEX.Orchestration;

using Torritix.TechHub.Analytics;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

public partial class AnalyticsExecutor : IAnalyticsExecutor, IExecutor
{
    private static readonly Dictionary<DatatypeId, Type> _alertDatatypeIdToTypeMap = new Dictionary<DatatypeId, Type>();

    private static readonly Dictionary<DatatypeId, Type> _analyticDatatypeIdToTypeMap = new Dictionary<DatatypeId, Type>();

    private readonly IDtpLog? _log;

    private readonly IClientRequestHandler RequestHandler;

    public AnalyticsExecutor(IClientRequestHandler crh, IDtpLog? log)
    {
        this._log = log;
        this.RequestHandler = crh;

        InitAllAnalysisDatatypeIdToTypeDictionary();
        InitAllAlertDatatypeIdToTypeDictionary();
    }
}

/*
 * Exposes the privacy capabilities list, read lazily from the IPrivacy configuration that the
 * repository supplies at construction. The first read of Capabilities calls GetCapabilities and
 * caches the result. If that call throws, the error is logged and an empty list is cached instead,
 * so later reads do not retry.
 */
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.UUE.CoreCommon.Privacy.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.Privacy.Implementations;
public class PrivacyRepository : IPrivacyRepository
{
    private readonly IRepository _repository;
    private readonly IPrivacy _privacy;
    private readonly ILog _log;

    private List<PrivacyCapabilities>? _capabilities;

    public PrivacyRepository(IRepository repository, ILog log)
    {
        this._repository = repository ?? throw new ArgumentNullException(nameof(repository));
        this._log = log ?? throw new ArgumentNullException(nameof(log));

        // GetConfiguration runs inside the constructor, so a failure to obtain IPrivacy surfaces
        // at construction rather than on the first read.
        this._privacy = repository.GetConfiguration<IPrivacy>();
    }

    public List<PrivacyCapabilities> Capabilities
    {
        get
        {
            if (this._capabilities == null)
            {
                try
                {
                    this._capabilities = this._privacy.GetCapabilities();
                }
                catch (Exception ex)
                {
                    this._log.Error($"{nameof(PrivacyRepository)}: GetCapabilities raised exception. " + ex);

                    this._capabilities = new List<PrivacyCapabilities>();
                }
            }

            return this._capabilities;
        }
    }
}

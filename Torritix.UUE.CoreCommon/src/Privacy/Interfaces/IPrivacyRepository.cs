using Torritix.Enterprise.Client.Framework.Contract.Privacy;

namespace Torritix.UUE.CoreCommon.Privacy.Interfaces;

public interface IPrivacyRepository
{
    /// <summary>
    /// Returns current capabilities of privacy.
    /// </summary>
    public List<PrivacyCapabilities> Capabilities { get; }
}

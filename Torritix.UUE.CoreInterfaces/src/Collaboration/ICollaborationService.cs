using Torritix.Client.Framework.Common;

namespace Torritix.UUE.CoreInterfaces.Collaboration
{
    /// <summary>
    /// The collaboration service plugin the Collaboration page loads on demand.
    /// </summary>
    public interface ICollaborationService : IFrameworkPlugin
    {
    }
}

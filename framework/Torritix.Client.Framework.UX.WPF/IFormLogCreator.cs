using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>The console's logger source for the plugins it hosts: one logger per log id.</summary>
    public interface IFormLogCreator
    {
        ILog Create(string logId);
    }
}

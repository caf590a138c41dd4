using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.PluginConditions;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// A plugin that reports its condition (running, error, stopped) and tells when it changes.
    /// </summary>
    public interface IFrameworkPluginConditionNotification
    {
        event EventHandler PluginConditionChangeHandler;

        Task<PluginCondition> CurrentConditionAsync();
    }
}

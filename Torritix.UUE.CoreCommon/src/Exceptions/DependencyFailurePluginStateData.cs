/*
 * Holds a plugin state and a dependency failure code as model enums, either given directly or
 * mapped from a detail object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Contract.Fault;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class DependencyFailurePluginStateData
    {
        public DependencyFailurePluginStateData(PluginStateModel pluginState, DependencyFailCodeModel dependencyFailCode)
        {
            PluginState = pluginState;
            DependencyFailCode = dependencyFailCode;
        }

        /// <summary>
        /// Maps by member name: each source enum value is turned into its name with ToString and
        /// parsed into the model enum, so the names must match or Enum.Parse throws. The detail
        /// must also be an InvalidPluginStateDetail, or the cast throws InvalidCastException.
        /// </summary>
        internal DependencyFailurePluginStateData(DependencyFailurePluginStateDetail detail)
        {
            detail = detail ?? throw new ArgumentNullException(nameof(detail));
            PluginState = Enum.Parse<PluginStateModel>(((InvalidPluginStateDetail)detail).State.ToString());
            DependencyFailCode = Enum.Parse<DependencyFailCodeModel>(detail.FailCode.ToString());
        }

        
        public PluginStateModel PluginState { get; }
        public DependencyFailCodeModel DependencyFailCode { get; }
    }
}

/*
 * Exception carrying a DependencyFailurePluginStateData with a plugin's state and failure code; no
 * message is passed, so the base default message is used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Contract.Fault;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class DependencyFailureException : Exception
    {
        public DependencyFailureException(DependencyFailurePluginStateData dependencyFailurePluginState)
        {
            DependencyFailurePluginState = dependencyFailurePluginState;
        }

        public DependencyFailurePluginStateData DependencyFailurePluginState { get; }
    }
}

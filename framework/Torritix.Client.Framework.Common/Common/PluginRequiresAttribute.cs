using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Names a plugin this plugin needs. The agent starts the required plugin first; when it is not there, the
    /// plugin is not started, unless <see cref="AllowDynamicResolving"/> says it finds the other one itself later.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class PluginRequires : Attribute
    {
        public string Id { get; set; }

        public string Version { get; set; }

        public bool AllowDynamicResolving { get; set; }
    }
}

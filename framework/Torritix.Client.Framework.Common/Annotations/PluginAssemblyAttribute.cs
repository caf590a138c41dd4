using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks an assembly as holding the plugin with the given id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class PluginAssemblyAttribute : Attribute
    {
        public PluginAssemblyAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}

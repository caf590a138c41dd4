using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks a class the agent creates as a plugin. The agent looks for this attribute, or one derived from it,
    /// on every class of the assemblies it loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name, PluginOrderGroupType orderGroup = PluginOrderGroupType.Unspecified)
        {
            Id = new Guid(id);
            Name = name;
            OrderGroup = orderGroup;
        }

        public Guid Id { get; }

        public string Name { get; }

        public PluginOrderGroupType OrderGroup { get; }

        public string Version { get; set; }

        public string Description { get; set; }

        public Category Category { get; set; }
    }

    /// <summary>
    /// What a plugin does, as the agent reports it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DescriptorAttribute : Attribute
    {
        public DescriptorAttribute()
        {
        }

        public DescriptorAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; set; }
    }

    /// <summary>
    /// Who publishes a plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; }

        public string Website { get; set; }

        public string Support { get; set; }
    }

    /// <summary>
    /// The interfaces a plugin publishes to the other plugins and processes of the agent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(params Type[] interfaces)
        {
            Interfaces = interfaces ?? Array.Empty<Type>();
        }

        public Type[] Interfaces { get; }
    }

    /// <summary>
    /// The interfaces a plugin publishes to unelevated (user session) processes too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PublishedUnelevatedInterfaceAttribute : PublishedInterfaceAttribute
    {
        public PublishedUnelevatedInterfaceAttribute(params Type[] interfaces)
            : base(interfaces)
        {
        }
    }

    /// <summary>
    /// The types that cross the published interfaces of a plugin besides the interface types themselves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DependencyKnownTypesAttribute : Attribute
    {
        public DependencyKnownTypesAttribute(params Type[] knownTypes)
        {
            KnownTypes = knownTypes ?? Array.Empty<Type>();
        }

        public Type[] KnownTypes { get; }
    }
}

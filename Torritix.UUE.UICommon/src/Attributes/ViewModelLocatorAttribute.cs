using System;

namespace Torritix.UUE.UICommon.Attributes
{
    /// <summary>
    /// Names the page plugin whose view a view model interface serves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class ViewModelLocatorAttribute : Attribute
    {
        public string PluginId { get; set; }
    }
}

using System;
using System.ComponentModel;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// The value's [Description], else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}

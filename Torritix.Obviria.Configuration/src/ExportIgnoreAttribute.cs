using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Marks a config property that ConfigProperty reads as ConfigValue&lt;T&gt;.Default, so it is
    /// exported as a default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExportIgnoreAttribute : Attribute
    {
        #region Constructors and destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportIgnoreAttribute" /> class.
        /// </summary>
        public ExportIgnoreAttribute()
        {
        }

        #endregion
    }
}

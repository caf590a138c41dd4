using System;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Represents a <see cref="PropertyAccessor"/> class and its members, which provides abstracts gets or sets the property value of the object.
    /// </summary>
    public abstract class PropertyAccessor
    {
        /// <summary>
        /// The property metadata to get or set.
        /// </summary>
        protected PropertyInfo PropertyInfo {
            get;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name => PropertyInfo.Name;

        /// <summary>
        /// Gets a value that indicates whether the property can be written.
        /// </summary>
        public bool CanWrite => PropertyInfo.CanWrite;

        /// <summary>
        /// Constructs an instance of <see cref="PropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The name of the property.</param>
        internal PropertyAccessor( PropertyInfo objInfo )
        {
            // The PropertyInfo is not checked for null. Name, CanWrite and the derived compilers
            // all dereference it.
            PropertyInfo = objInfo;
        }

        /// <summary>
        /// Sets the property value
        /// </summary>
        /// <param name="setValue">Action method <see cref="Action"/> which sets the property value.</param>
        protected void SetValue( Action setValue )
        {
            // This is the single place where writability is enforced for all accessors, before any
            // compiled setter runs.
            if ( CanWrite )
            {
                setValue();
            }
            else
            {
                throw new InvalidOperationException( $"Property '{PropertyInfo.Name}' does not have a setter and cannot be assigned a new value" );
            }
        }
    }
}

using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Represents an <see cref="StaticPropertyAccessor"/> class which gets and sets an object.
    /// </summary>
    public sealed class StaticPropertyAccessor : RuntimeStaticPropertyAccessor
    {
        /// <summary>
        /// Constructs an instance of <see cref="StaticPropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata, <see cref="PropertyInfo"/>.</param>
        public StaticPropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <returns>The value of the static property.</returns>
        public new object GetValue()
        {
            // This only makes the protected base getter public.
            return base.GetValue();
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="objValue">The value to set.</param>
        public new void SetValue( object objValue )
        {
            // This throws InvalidOperationException when the property is read-only.
            base.SetValue( objValue );
        }
    }

    /// <summary>
    /// Represents an <see cref="StaticPropertyAccessor{T}"/> class which gets and sets an object.
    /// </summary>
    /// <typeparam name="T">The type of the accessed property.</typeparam>
    public sealed class StaticPropertyAccessor<T> : RuntimeStaticPropertyAccessor<T>
    {
        /// <summary>
        /// Constructs an instance of <see cref="StaticPropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata, <see cref="PropertyInfo"/>.</param>
        public StaticPropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        public new T GetValue()
        {
            // This returns the value converted to T by the compiled getter.
            return base.GetValue();
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="varValue">The value for the property of the specified object.</param>
        public new void SetValue( T varValue )
        {
            // This throws InvalidOperationException when the property is read-only.
            base.SetValue( varValue );
        }
    }
}

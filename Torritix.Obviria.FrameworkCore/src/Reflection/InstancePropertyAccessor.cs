using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Represents an <see cref="InstancePropertyAccessor"/> class which gets and sets an object.
    /// </summary>
    public sealed class InstancePropertyAccessor : RuntimeInstancePropertyAccessor
    {
        /// <summary>
        /// Constructs an instance of <see cref="InstancePropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata, <see cref="PropertyInfo"/>.</param>
        public InstancePropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of property whose value should be get.</param>
        /// <returns>The property type value.</returns>
        public new object GetValue( object objOwner )
        {
            // This exposes the protected base getter publicly and adds nothing else.
            return base.GetValue( objOwner );
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of the property whose value should be set.</param>
        /// <param name="objValue">The value for the property of the specified object.</param>
        public new void SetValue( object objOwner, object objValue )
        {
            // This call fails with InvalidOperationException when the property has no setter.
            base.SetValue( objOwner, objValue );
        }
    }

    /// <summary>
    /// Represents an <see cref="InstancePropertyAccessor{T}"/> class which gets and sets an object.
    /// </summary>
    /// <typeparam name="T">The type of the accessed property.</typeparam>
    public sealed class InstancePropertyAccessor<T> : RuntimeInstancePropertyAccessor<T>
    {
        /// <summary>
        /// Constructs an instance of <see cref="InstancePropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata, <see cref="PropertyInfo"/>.</param>
        public InstancePropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of property whose value should be get.</param>
        public new T GetValue( object objOwner )
        {
            // This returns the value already converted to T by the compiled getter. The conversion
            // fails at run time when T does not match the property's type.
            return base.GetValue( objOwner );
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of the property whose value should be set.</param>
        /// <param name="varValue">The value for the property of the specified object.</param>
        public new void SetValue( object objOwner, T varValue )
        {
            // The value is assigned without conversion, so T must be assignable to the property
            // type. Otherwise compiling the setter in the base constructor already fails.
            base.SetValue( objOwner, varValue );
        }
    }
}

using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Represents a runtime <see cref="RuntimeInstancePropertyAccessor"/> class which gets and sets the private members of an object.
    /// </summary>
    public class RuntimeInstancePropertyAccessor : PropertyAccessor
    {
        /// <summary>
        /// These delegates are built once per accessor, so the cost of compiling expressions is
        /// paid at construction and not on each access.
        /// </summary>
        private readonly Func<object, object> _GetValue;
        private readonly Action<object, object> _SetValue;

        /// <summary>
        /// Constructs a runtime instance of <see cref="RuntimeInstancePropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata.</param>
        protected RuntimeInstancePropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
            // The getter is always compiled. For a property with no get accessor, building the
            // expression throws here.
            _GetValue = CompileGetter( objInfo );
            // The setter is compiled only when the property is writable. Otherwise _SetValue stays
            // null, and the CanWrite check in PropertyAccessor.SetValue keeps it from being
            // called.
            if ( CanWrite )
            {
                _SetValue = CompileSetter( objInfo );
            }
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of the property whose value should be retrieved.</param>
        /// <returns>The value of the specified instance.</returns>
        protected virtual object GetValue( object objOwner )
        {
            return _GetValue( objOwner );
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of the property whose value should be set.</param>
        /// <param name="objValue">The value to set.</param>
        protected virtual void SetValue( object objOwner, object objValue )
        {
            // The call goes through the base SetValue so that a read-only property gives a clear
            // InvalidOperationException, not a null delegate call.
            SetValue( () => _SetValue( objOwner, objValue ) );
        }

        private static Func<object, object> CompileGetter( PropertyInfo objInfo )
        {
            ParameterExpression ownerParam = Expression.Parameter( typeof( object ), "OwnerParam" );
            // The owner is cast from object to the declaring type, and the result is boxed to
            // object. An owner of the wrong type gives InvalidCastException; a null owner gives
            // NullReferenceException for an instance property.
            return Expression.Lambda<Func<object, object>>(
                body: Expression.Convert( Expression.Property( Expression.Convert( ownerParam, objInfo.DeclaringType ), objInfo ), typeof( object ) ),
                ownerParam ).Compile();
        }

        private static Action<object, object> CompileSetter( PropertyInfo objInfo )
        {
            ParameterExpression ownerParam = Expression.Parameter( typeof( object ), "OwnerParam" );
            ParameterExpression valueParam = Expression.Parameter( typeof( object ), "ValueParam" );
            // The value is converted to the property type, so for value-type properties a null
            // value or a value of a different boxed type fails with an exception.
            return Expression.Lambda<Action<object, object>>(
                body: Expression.Assign( Expression.Property( Expression.Convert( ownerParam, objInfo.DeclaringType ), objInfo ), Expression.Convert( valueParam, objInfo.PropertyType ) ),
                ownerParam, valueParam ).Compile();
        }
    }

    /// <summary>
    /// Represents a runtime <see cref="RuntimeInstancePropertyAccessor"/> class which gets and sets the private members of an object.
    /// </summary>
    /// <typeparam name="T">The property type to get or set.</typeparam>
    public class RuntimeInstancePropertyAccessor<T> : PropertyAccessor
    {
        private readonly Func<object, T> _GetValue;
        private readonly Action<object, T> _SetValue;

        /// <summary>
        /// Constructs a runtime instance of <see cref="RuntimeInstancePropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata.</param>
        protected RuntimeInstancePropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
            _GetValue = CompileGetter( objInfo );
            if ( CanWrite )
            {
                _SetValue = CompileSetter( objInfo );
            }
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="objOwner">The object whose value to retrieve.</param>
        /// <returns>The value of the property.</returns>
        protected virtual T GetValue( object objOwner )
        {
            return _GetValue( objOwner );
        }

        /// <summary>
        /// Sets the new as the value of the property.
        /// </summary>
        /// <param name="objOwner">The owner of the property to be set to the new value.</param>
        /// <param name="objValue">The value to set the property to.</param>
        protected virtual void SetValue( object objOwner, T objValue )
        {
            SetValue( () => _SetValue( objOwner, objValue ) );
        }

        private static Func<object, T> CompileGetter( PropertyInfo objInfo )
        {
            ParameterExpression ownerParam = Expression.Parameter( typeof( object ), "OwnerParam" );
            // The property value is converted to T. When T is object or a base type this boxes or
            // upcasts the value; a T with no conversion makes compilation throw.
            return Expression.Lambda<Func<object, T>>(
                body: Expression.Convert( Expression.Property( Expression.Convert( ownerParam, objInfo.DeclaringType ), objInfo ), typeof( T ) ),
                ownerParam ).Compile();
        }

        private static Action<object, T> CompileSetter( PropertyInfo objInfo )
        {
            ParameterExpression ownerParam = Expression.Parameter( typeof( object ), "OwnerParam" );
            ParameterExpression valueParam = Expression.Parameter( typeof( T ), "ValueParam" );
            // valueParam is already typed as T and is assigned with no Convert. Expression.Assign
            // rejects, at compile time, a T that the property type cannot accept.
            return Expression.Lambda<Action<object, T>>(
                body: Expression.Assign( Expression.Property( Expression.Convert( ownerParam, objInfo.DeclaringType ), objInfo ), valueParam ),
                ownerParam,
                valueParam ).Compile();
        }
    }
}

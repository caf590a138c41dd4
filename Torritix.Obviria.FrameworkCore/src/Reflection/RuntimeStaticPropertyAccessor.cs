using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Represents a runtime <see cref="RuntimeStaticPropertyAccessor"/> class which gets and sets the public members of an object.
    /// </summary>
    public class RuntimeStaticPropertyAccessor : PropertyAccessor
    {
        private readonly Func<object> _GetValue;
        private readonly Action<object> _SetValue;

        /// <summary>
        /// Constructs a runtime instance of <see cref="RuntimeInstancePropertyAccessor"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata.</param>
        protected RuntimeStaticPropertyAccessor( PropertyInfo objInfo )
            : base( objInfo )
        {
            // Static accessors compile against a null instance, so objInfo must be a static
            // property. An instance property fails during expression building here.
            _GetValue = CompileGetter( objInfo );
            if ( CanWrite )
            {
                _SetValue = CompileSetter( objInfo );
            }
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <returns>The value of the specified instance.</returns>
        protected virtual object GetValue()
        {
            return _GetValue();
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="objValue">The value to set.</param>
        protected virtual void SetValue( object objValue )
        {
            // An explicit base call is used to reach the Action overload in PropertyAccessor,
            // because this class declares its own SetValue(object).
            base.SetValue( () => _SetValue( objValue ) );
        }

        private static Func<object> CompileGetter( PropertyInfo objInfo )
        {
            // The getter has no parameters. The result is boxed to object, so value-type
            // properties come back boxed.
            return Expression.Lambda<Func<object>>(
                body: Expression.Convert( Expression.Property( null, objInfo ), typeof( object ) )
            ).Compile();
        }

        private static Action<object> CompileSetter( PropertyInfo objInfo )
        {
            ParameterExpression valueParam = Expression.Parameter( typeof( object ), "ValueParam" );
            return Expression.Lambda<Action<object>>(
                body: Expression.Assign( Expression.Property( null, objInfo ), Expression.Convert( valueParam, objInfo.PropertyType ) ), valueParam ).Compile();
        }
    }

    /// <summary>
    /// Represents a runtime <see cref="RuntimeStaticPropertyAccessor{T}"/> class which gets and sets the public members of an object.
    /// </summary>
    /// <typeparam name="T">The property type to get or set.</typeparam>
    public class RuntimeStaticPropertyAccessor<T> : PropertyAccessor
    {
        private readonly Func<T> _GetValue;
        private readonly Action<T> _SetValue;

        /// <summary>
        /// Constructs a runtime instance of <see cref="RuntimeStaticPropertyAccessor{T}"/>.
        /// </summary>
        /// <param name="objInfo">The property metadata.</param>
        protected RuntimeStaticPropertyAccessor( PropertyInfo objInfo )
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
        /// <returns>The value of the property.</returns>
        protected virtual T GetValue()
        {
            return _GetValue();
        }

        /// <summary>
        /// Sets the new as the value of the property.
        /// </summary>
        /// <param name="objValue">The value to set the property to.</param>
        protected virtual void SetValue( T objValue )
        {
            // Here SetValue(T) does not hide the Action overload in PropertyAccessor, except when
            // T is Action, where overload resolution would pick this method again.
            SetValue( () => _SetValue( objValue ) );
        }

        private static Func<T> CompileGetter( PropertyInfo objInfo )
        {
            return Expression.Lambda<Func<T>>(
                body: Expression.Convert( Expression.Property( null, objInfo ), typeof( T ) )
            ).Compile();
        }

        private static Action<T> CompileSetter( PropertyInfo objInfo )
        {
            ParameterExpression valueParam = Expression.Parameter( typeof( T ), "ValueParam" );
            // No conversion is applied, so T must be assignable to the property type when the
            // setter is compiled.
            return Expression.Lambda<Action<T>>(
                Expression.Assign( Expression.Property( null, objInfo ), valueParam ),
                valueParam
            ).Compile();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Provides <see cref="Type"/> extended utility methods.
    /// </summary>
    public static class TypeEx
    {
        /// <summary>
        /// A plain Dictionary is shared by every caller. The overload that takes
        /// bThrowOnError locks it while reading and writing.
        /// </summary>
        private static readonly Dictionary<string, Type> _TypeNameToTypeMap = new();

        #region TypeEx Utility methods

        /// <summary>
        /// Retrieves the Type represent by specified name from its internal dictionary. If it can not be found, this method
        /// resolves the type using <see cref="Type.GetType( string )"/>, adds it to internal dictionary with its fully qualified name as the key and
        /// returns resolved Type to the caller.
        /// </summary>
        /// <param name="strTypeName">Fully qualified type name. <see cref="Type.FullName"/></param>
        /// <returns>Type represented by specified name.</returns>
        public static Type GetType( string strTypeName )
        {
            // EnsuredGetSafe resolves and stores the type under the given name, not under
            // Type.FullName. The same type can therefore be cached under several spellings.
            return _TypeNameToTypeMap.EnsuredGetSafe( strTypeName, () => Type.GetType( strTypeName ) );
        }

        /// <summary>
        /// Retrieves the Type represent by specified name from its internal dictionary. If it can not be found, this method
        /// resolves the type using <see cref="Type.GetType( string, bool )"/>, adds it to internal dictionary with its fully qualified name as the key and
        /// returns resolved Type to the caller.
        /// </summary>
        /// <param name="strTypeName">Fully qualified type name. <see cref="Type.FullName"/></param>
        /// <param name="bThrowOnError">Whether to throw TypLoadException, when type resolution fails.</param>
        /// <returns>Type represented by specified name.</returns>
        /// <exception cref="TypeLoadException">If assembly containing specified type could not be loaded</exception>
        public static Type GetType( string strTypeName, bool bThrowOnError )
        {
            lock ( _TypeNameToTypeMap )
            {
                // A cached null is treated as a miss, so names that failed to resolve earlier are
                // retried on every call and not remembered as failures.
                if ( !_TypeNameToTypeMap.TryGetValue( strTypeName, out Type varType ) || varType is null )
                {
                    // A null result is stored when bThrowOnError is false and the type is not found.
                    // The check above makes the next call try again.
                    _TypeNameToTypeMap[ strTypeName ] = varType = Type.GetType( strTypeName, bThrowOnError );
                }

                return varType;
            }
        }

        /// <summary>
        /// Retrieves the name of property using the lambda expression from the property without having to specify the property name in string format.
        /// e.g name = TypeEx.GetPropertyName(()=>Instance.Name) etc. where Name is the property declared under class Instance
        /// </summary>
        /// <typeparam name="T">Any object type to which <paramref name="objMemberExpression"/> executes.</typeparam>
        /// <param name="objMemberExpression">Lambda expression represents getting the value from the property of the object.</param>
        /// <returns>Name of the property accessed through <paramref name="objMemberExpression"/>.</returns>
        public static string GetPropertyName<T>( Expression<Func<T>> objMemberExpression )
        {
            // Only a direct member access body is accepted. A body such as a method call throws
            // InvalidCastException, and a boxed value-type property arrives as a Convert node and
            // throws as well.
            return ( (MemberExpression) objMemberExpression.Body ).Member.Name;
        }

        /// <summary>
        /// Retrieves the type from application runtime by finding across all the assemblies.
        /// </summary>
        /// <param name="typeName">A string containing a name including its namespace.</param>
        /// <returns>The first <see cref="Type"/> object that matches the specified name; or null if a matching type object could not be found.</returns>
        public static Type GetFirstFoundType( string typeName )
        {
            // Assemblies are searched in load order and the first match wins. Names must be
            // namespace-qualified, and only assemblies that are already loaded are searched.
            return AppDomain.CurrentDomain
                .GetAssemblies()
                .Select( item => item.GetType( typeName ) )
                .FirstOrDefault( item => item != null );
        }

        #endregion
    }
}

/*
 * Gets and sets properties through compiled expression-tree delegates instead of
 * PropertyInfo.GetValue and SetValue, and caches them along with each property's attribute list.
 * Every Cached method fetches its delegate from one of five static dictionaries keyed by
 * PropertyInfo through EnsuredGetSafe. The matching Compile method is used to build an entry when
 * one is missing, and the delegate is then invoked. The delegates call the property's own get or
 * set accessor, so any logic in those accessors runs on every call. The Compile methods can also
 * be called directly to get an uncached delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_Reflection_PropertyInfo
    {
        /// <summary>
        /// Holds attributes read with inherit set to false. Each of the five maps is filled
        /// independently on first use.
        /// </summary>
        static private readonly Dictionary<PropertyInfo, IEnumerable<Attribute>> _TypeToAttributesMap = new();
        static private readonly Dictionary<PropertyInfo, GetInstanceValueHandler> _TypeToInstanceGetterMap = new();
        static private readonly Dictionary<PropertyInfo, GetStaticValueHander> _TypeToStaticGetterMap = new();
        static private readonly Dictionary<PropertyInfo, SetInstanceValueHandler> _TypeToInstanceSetterMap = new();
        static private readonly Dictionary<PropertyInfo, SetStaticValueHandler> _TypeToStaticSetterMap = new();


        static public IEnumerable<Attribute> GetCustomAttributesCached(this PropertyInfo objPropertyInfo) =>
            _TypeToAttributesMap.EnsuredGetSafe(objPropertyInfo, () => objPropertyInfo.GetCustomAttributes<Attribute>(false));

        /// <summary>
        /// The delegate casts the owner to the declaring type, so a null owner or an owner of
        /// another type fails only on invocation.
        /// </summary>
        static public Object? GetInstanceValueCached(this PropertyInfo objPropertyInfo, Object? objOwner) =>
            _TypeToInstanceGetterMap.EnsuredGetSafe(objPropertyInfo, () => objPropertyInfo.CompileGetInstanceValue()).Invoke(objOwner);

        static public Object? GetStaticValueCached(this PropertyInfo objPropertyInfo) =>
            _TypeToStaticGetterMap.EnsuredGetSafe(objPropertyInfo, () => objPropertyInfo.CompileGetStaticValue()).Invoke();

        /// <summary>
        /// When the declaring type is a struct, the setter changes an unboxed copy and stores a
        /// newly boxed copy back into objOwner. Callers must use that updated reference afterwards.
        /// </summary>
        static public void SetInstanceValueCached(this PropertyInfo objPropertyInfo, ref Object? objOwner, Object? objValue) =>
            _TypeToInstanceSetterMap.EnsuredGetSafe(objPropertyInfo, () => objPropertyInfo.CompileSetInstanceValue()).Invoke(ref objOwner, objValue);

        static public void SetStaticValueCached(this PropertyInfo objPropertyInfo, Object? objValue) =>
            _TypeToStaticSetterMap.EnsuredGetSafe(objPropertyInfo, () => objPropertyInfo.CompileSetStaticValue()).Invoke(objValue);


        /// <summary>
        /// Builds (object owner) =&gt; (object)((DeclaringType)owner).Property. Value-type results
        /// are boxed by the outer Convert.
        /// </summary>
        static public GetInstanceValueHandler CompileGetInstanceValue(this PropertyInfo objPropertyInfo)
        {
            var objParameter = Expression.Parameter(typeof(Object), "Owner");

            return Expression.Lambda<GetInstanceValueHandler>
            (
                Expression.Convert(Expression.Property(Expression.Convert(objParameter, objPropertyInfo.DeclaringType!), objPropertyInfo), typeof(Object)),

                objParameter
            ).Compile();
        }

        /// <summary>
        /// A null instance expression is accepted only for static properties, so an instance
        /// property throws while the lambda is being built.
        /// </summary>
        static public GetStaticValueHander CompileGetStaticValue(this PropertyInfo objPropertyInfo) =>
            Expression.Lambda<GetStaticValueHander>
            (
                Expression.Convert(Expression.Property(null, objPropertyInfo), typeof(Object))
            ).Compile();

        /// <summary>
        /// Assign needs a writable property, so a property without a setter throws here rather than
        /// at invocation.
        /// </summary>
        static public SetInstanceValueHandler CompileSetInstanceValue(this PropertyInfo objPropertyInfo)
        {
            var objOwnerParameter = Expression.Parameter(typeof(Object).MakeByRefType(), "Owner");

            // The local holds the owner as its declaring type. For a value type it is an unboxed
            // copy that receives the new value.
            var objOwnerVariable = Expression.Variable(objPropertyInfo.DeclaringType!, "OwnerVariable");
            var objValueParameter = Expression.Parameter(typeof(Object), "Value");
            
            // The order matters: cast or unbox, set the property, then box the local back into the
            // ref parameter. Dropping the last assignment would discard the change for struct
            // owners.
            return Expression.Lambda<SetInstanceValueHandler>
            (
                Expression.Block
                (
                    [objOwnerVariable],

                    Expression.Assign(objOwnerVariable, Expression.Convert(objOwnerParameter, objPropertyInfo.DeclaringType!)),
                    Expression.Assign(Expression.Property(objOwnerVariable, objPropertyInfo), Expression.Convert(objValueParameter, objPropertyInfo.PropertyType)),
                    Expression.Assign(objOwnerParameter, Expression.Convert(objOwnerVariable, typeof(Object)))
                ),

                objOwnerParameter,
                objValueParameter
            ).Compile();
        }

        /// <summary>
        /// The value is converted to PropertyType on every call, so a wrong type, or null for a
        /// value-type property, throws at that point.
        /// </summary>
        static public SetStaticValueHandler CompileSetStaticValue(this PropertyInfo objPropertyInfo)
        {
            var objValueParameter = Expression.Parameter(typeof(Object), "Value");

            return Expression.Lambda<SetStaticValueHandler>
            (
                Expression.Assign(Expression.Property(null, objPropertyInfo), Expression.Convert(objValueParameter, objPropertyInfo.PropertyType)),

                objValueParameter
            ).Compile();
        }
    }
}

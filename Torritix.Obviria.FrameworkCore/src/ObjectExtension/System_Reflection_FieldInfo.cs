/*
 * Reads and writes fields through compiled expression-tree delegates instead of FieldInfo.GetValue
 * and SetValue, and caches those delegates and each field's attribute list. Each Cached method
 * looks up its static dictionary through EnsuredGetSafe. The matching Compile method supplies the
 * value when it is missing, and the delegate is then invoked with the caller's arguments. The
 * Compile methods can also be called directly to get a fresh, uncached delegate. The five
 * dictionaries are keyed by FieldInfo, are shared by every caller and are separate from one
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_Reflection_FieldInfo
    {
        /// <summary>
        /// Attributes are read with inherit set to false, so only attributes declared on the field
        /// itself are cached.
        /// </summary>
        static private readonly Dictionary<FieldInfo, IEnumerable<Attribute>> _TypeToAttributesMap = new();

        static private readonly Dictionary<FieldInfo, GetInstanceValueHandler> _TypeToInstanceGetterMap = new();

        static private readonly Dictionary<FieldInfo, GetStaticValueHander> _TypeToStaticGetterMap = new();

        static private readonly Dictionary<FieldInfo, SetInstanceValueHandler> _TypeToInstanceSetterMap = new();

        static private readonly Dictionary<FieldInfo, SetStaticValueHandler> _TypeToStaticSetterMap = new();



        static public IEnumerable<Attribute> GetCustomAttributesCached(this FieldInfo objFieldInfo) =>
            _TypeToAttributesMap.EnsuredGetSafe(objFieldInfo, () => objFieldInfo.GetCustomAttributes<Attribute>(false));

        /// <summary>
        /// The owner is cast to the field's declaring type inside the delegate, so a null owner, or
        /// an owner of another type, fails only when the delegate runs.
        /// </summary>
        static public Object? GetInstanceValueCached(this FieldInfo objFieldInfo, Object? objOwner) =>
            _TypeToInstanceGetterMap.EnsuredGetSafe(objFieldInfo, () => objFieldInfo.CompileGetInstanceValue()).Invoke(objOwner);

        static public Object? GetStaticValueCached(this FieldInfo objFieldInfo) =>
            _TypeToStaticGetterMap.EnsuredGetSafe(objFieldInfo, () => objFieldInfo.CompileGetStaticValue()).Invoke();

        /// <summary>
        /// The owner is passed by ref because, for a struct declaring type, the delegate changes an
        /// unboxed copy and writes a newly boxed copy back into objOwner. The caller must keep the
        /// returned objOwner to see the change.
        /// </summary>
        static public void SetInstanceValueCached(this FieldInfo objFieldInfo, ref Object? objOwner, Object? objValue) =>
             _TypeToInstanceSetterMap.EnsuredGetSafe(objFieldInfo, () => objFieldInfo.CompileSetInstanceValue()).Invoke(ref objOwner, objValue);

        static public void SetStaticValueCached(this FieldInfo objFieldInfo, Object? objValue) =>
            _TypeToStaticSetterMap.EnsuredGetSafe(objFieldInfo, () => objFieldInfo.CompileSetStaticValue()).Invoke(objValue);



        /// <summary>
        /// Builds (object owner) =&gt; (object)((DeclaringType)owner).Field. The outer Convert
        /// boxes value-type fields.
        /// </summary>
        static public GetInstanceValueHandler CompileGetInstanceValue(this FieldInfo objFieldInfo)
        {
            var objParameter = Expression.Parameter(typeof(Object), "Owner");

            return Expression.Lambda<GetInstanceValueHandler>
            (
                Expression.Convert(Expression.Field(Expression.Convert(objParameter, objFieldInfo.DeclaringType!), objFieldInfo), typeof(Object)),

                objParameter
            ).Compile();
        }

        /// <summary>
        /// Expression.Field with a null instance accepts only static fields, so passing an instance
        /// field throws while the lambda is being built.
        /// </summary>
        static public GetStaticValueHander CompileGetStaticValue(this FieldInfo objFieldInfo) =>
            Expression.Lambda<GetStaticValueHander>
            (
                Expression.Convert(Expression.Field(null, objFieldInfo), typeof(Object))
            ).Compile();

        static public SetInstanceValueHandler CompileSetInstanceValue(this FieldInfo objFieldInfo)
        {
            var objOwnerParameter = Expression.Parameter(typeof(Object).MakeByRefType(), "Owner");

            // The typed local receives the converted owner so that the field can be assigned. For
            // a value-type owner this is an unboxed copy.
            var objOwnerVariable = Expression.Variable(objFieldInfo.DeclaringType!, "OwnerVariable");
            var objValueParameter = Expression.Parameter(typeof(Object), "Value");

            // The three steps must keep this order: unbox or cast, assign the converted value,
            // then write the owner back. Without the last step, a struct owner would lose the new
            // value.
            return Expression.Lambda<SetInstanceValueHandler>
            (
                Expression.Block
                (
                    [objOwnerVariable],

                    Expression.Assign(objOwnerVariable, Expression.Convert(objOwnerParameter, objFieldInfo.DeclaringType!)),
                    Expression.Assign(Expression.Field(objOwnerVariable, objFieldInfo), Expression.Convert(objValueParameter, objFieldInfo.FieldType)),
                    Expression.Assign(objOwnerParameter, Expression.Convert(objOwnerVariable, typeof(Object)))
                ),

                objOwnerParameter,
                objValueParameter
            ).Compile();
        }

        /// <summary>
        /// The value is converted to FieldType when the delegate runs, so a value of the wrong
        /// type, or null for a value-type field, fails there.
        /// </summary>
        static public SetStaticValueHandler CompileSetStaticValue(this FieldInfo objFieldInfo)
        {
            var objValueParameter = Expression.Parameter(typeof(Object), "Value");

            return Expression.Lambda<SetStaticValueHandler>
            (
                Expression.Assign(Expression.Field(null, objFieldInfo), Expression.Convert(objValueParameter, objFieldInfo.FieldType)),

                objValueParameter
            ).Compile();
        }
    }
}

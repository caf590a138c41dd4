/*
 * Gives dynamic code access to the static fields, properties and methods of a Type, public or not.
 * From wraps a Type as an object for use through dynamic. Each operation asks GetMetaObject for an
 * ExposedStaticMetaType, which finds the member on the wrapped Type by reflection and emits an
 * expression with a null instance. Every wrapper has the same runtime type, so the rules are
 * guarded by comparing the wrapper's Type property with the bound Type, and a cached rule is not
 * reused for a different exposed type.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Static deep reflection.
    /// </summary>
    public class ExposedType : IDynamicMetaObjectProvider
    {
        /// <summary>
        /// Protected, so wrappers come from From or subclasses; refusing a null type keeps
        /// GetHashCode and the bind methods from dereferencing null.
        /// </summary>
        protected ExposedType(Type objType)
        {
            if (objType == null)
                throw new ArgumentNullException(nameof(objType));

            Type = objType;
        }

        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            // The DLR calls this for each dynamic operation; parameter evaluates to this wrapper
            // at run time.
            return new ExposedStaticMetaType(parameter, this);
        }

        public override int GetHashCode()
        {
            // Hashing and Equals both follow only the wrapped Type, so two wrappers of the same
            // Type are interchangeable.
            return Type.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ExposedType etSecond = obj as ExposedType;
            return ((etSecond != null) && (Type == etSecond.Type));
        }

        public Type Type { get; protected set; }

        protected static Expression GetTypeExpression(Expression objExposedObjectExpression)
        {
            // Yields ((ExposedType)expr).Type, which the restrictions use to test at run time
            // which type a wrapper exposes.
            return Expression.Property(Expression.Convert(objExposedObjectExpression, typeof(ExposedType)), nameof(Type));
        }

        public static bool operator ==(ExposedType objLeft, ExposedType objRight)
        {
            // Static object.Equals handles null operands before it calls the Equals override.
            return Equals(objLeft, objRight);
        }

        public static bool operator !=(ExposedType objLeft, ExposedType objRight)
        {
            return !Equals(objLeft, objRight);
        }

        public static object From(Type objType)
        {
            // Returns the wrapper typed as object, for assignment to dynamic; null gives null
            // rather than an exception.
            return (objType != null)
                ? new ExposedType(objType)
                : default(object);
        }

        /// <summary>
        /// Its base restriction checks only the wrapper's runtime type, which is ExposedType for
        /// every wrapper made by From, so each Bind method adds a check on the exposed Type.
        /// </summary>
        protected class ExposedStaticMetaType : DynamicMetaObject
        {
            public ExposedStaticMetaType(Expression objExpression, ExposedType objValue)
                : base(objExpression, BindingRestrictions.GetTypeRestriction(objExpression, objValue.GetType()), objValue)
            {
            }

            public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
            {
                Type objExposedType = GetExposedStaticType();

                Expression objAccessExp;
                {
                    // The search is limited to static members, public and non-public, and a field
                    // is taken before a property of the same name.
                    FieldInfo fiInfo = objExposedType.GetField(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);

                    if (fiInfo != null)
                    {
                        // A null instance expression makes this a static field read; the value is
                        // then converted to binder.ReturnType.
                        objAccessExp = Expression.Convert(Expression.Field(null, fiInfo), binder.ReturnType);
                    }
                    else
                    {
                        PropertyInfo piInfo = objExposedType.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);

                        objAccessExp = (piInfo != null)
                            ? Expression.Convert(Expression.Property(null, piInfo), binder.ReturnType)
                            : default(Expression);
                    }
                }

                // The expression restriction compares the wrapper's Type with the bound Type, so a
                // wrapper of another type fails the test and forces a new bind; an unknown member
                // throws ArgumentException.
                return (objAccessExp != null)
                    ? new DynamicMetaObject(objAccessExp, Restrictions.Merge(BindingRestrictions.GetExpressionRestriction(Expression.Equal(GetTypeExpression(Expression), Expression.Constant(objExposedType, typeof(Type))))))
                    : throw new ArgumentException($"Unable to generate GetMember binding code for the {objExposedType.FullName}.{binder.Name}");
            }

            public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value)
            {
                Type objExposedType = GetExposedStaticType();

                Expression objAccessExp;
                {
                    FieldInfo fiInfo = objExposedType.GetField(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);

                    if (fiInfo != null)
                    {
                        // The incoming value is converted to the field type, and the assigned
                        // value, converted to binder.ReturnType, becomes the expression's result.
                        objAccessExp = Expression.Convert(Expression.Assign(Expression.Field(null, fiInfo), Expression.Convert(value.Expression, fiInfo.FieldType)), binder.ReturnType);
                    }
                    else
                    {
                        PropertyInfo piInfo = objExposedType.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);

                        objAccessExp = (piInfo != null)
                            ? Expression.Convert(Expression.Assign(Expression.Property(null, piInfo), Expression.Convert(value.Expression, piInfo.PropertyType)), binder.ReturnType)
                            : default(Expression);
                    }
                }

                return (objAccessExp != null)
                    ? new DynamicMetaObject(objAccessExp, Restrictions.Merge(BindingRestrictions.GetExpressionRestriction(Expression.Equal(GetTypeExpression(Expression), Expression.Constant(objExposedType, typeof(Type))))))
                    : throw new ArgumentException($"Unable to generate SetMember binding code for the {objExposedType.FullName}.{binder.Name}");
            }

            public override DynamicMetaObject BindInvokeMember(InvokeMemberBinder binder, DynamicMetaObject[] args)
            {
                Type objExposedType = GetExposedStaticType();

                // The overload is chosen by the runtime types of the supplied arguments, a null
                // argument by its static type, searching static methods only.
                MethodInfo miInfo = objExposedType.GetMethod(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, default(Binder), args.Select(larg => larg.LimitType).ToArray(), default(ParameterModifier[]));
                Expression objInvokeExp;

                if (miInfo != null)
                {
                    ParameterInfo[] objParameterInfoArr = miInfo.GetParameters();

                    int iCount = args.Length;
                    Expression[] objarrArgExp = new Expression[iCount];

                    for (int iIndex = 0; iIndex < iCount; iIndex++)
                        objarrArgExp[iIndex] = Expression.Convert(args[iIndex].Expression, objParameterInfoArr[iIndex].ParameterType);

                    // A void method is followed by default(ReturnType), so the call site still
                    // receives a value.
                    objInvokeExp = (miInfo.ReturnType != typeof(void))
                        ? Expression.Convert(Expression.Call(null, miInfo, objarrArgExp), binder.ReturnType)
                        : Expression.Block(Expression.Call(null, miInfo, objarrArgExp), Expression.Default(binder.ReturnType));
                }
                else
                    objInvokeExp = default(Expression);

                // Adds per-argument restrictions on top of the Type check: null arguments must
                // stay null and the others must keep their runtime type for the rule to be reused.
                return (objInvokeExp != null)
                    ? new DynamicMetaObject(objInvokeExp, args.Aggregate(Restrictions.Merge(BindingRestrictions.GetExpressionRestriction(Expression.Equal(GetTypeExpression(Expression), Expression.Constant(objExposedType, typeof(Type))))), (objRestr, larg) => objRestr.Merge((larg.Value == null) ? BindingRestrictions.GetInstanceRestriction(larg.Expression, null) : BindingRestrictions.GetTypeRestriction(larg.Expression, larg.LimitType))))
                    : throw new ArgumentException($"Unable to generate InvokeMember binding code for the {objExposedType.FullName}.{binder.Name}");
            }

            private Type GetExposedStaticType()
            {
                // The meta object's Value is the ExposedType wrapper that the constructor passed
                // to the base.
                return ((ExposedType)Value).Type;
            }
        }
    }
}

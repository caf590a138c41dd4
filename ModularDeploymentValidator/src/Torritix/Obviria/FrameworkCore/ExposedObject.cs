/*
 * Wraps an arbitrary object so that dynamic code can read and write its fields and properties and
 * call its methods, non-public instance members included, through the DLR. Callers get a wrapper
 * from New or From as a plain object and use it through dynamic. Each dynamic operation asks
 * GetMetaObject for an ExposedMetaObject, whose Bind methods find the member by reflection on the
 * wrapped value's runtime type and return an expression tree with restrictions. The generated code
 * reads Value through the wrapper each time it runs, and the restrictions tie a cached rule to the
 * wrapped type, so a different type is bound again.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Deep reflection.
    /// </summary>
    public class ExposedObject : IDynamicMetaObjectProvider
    {
        /// <summary>
        /// Protected, so instances come only from New, From or subclasses; refusing null keeps
        /// Value non-null, which GetHashCode and GetExposedObjectType rely on.
        /// </summary>
        protected ExposedObject(object objValue)
        {
            if (objValue == null)
                throw new ArgumentNullException(nameof(objValue));

            Value = objValue;
        }

        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            // The DLR binder calls this for each dynamic operation on the wrapper; parameter is
            // the expression that yields this wrapper at run time.
            return new ExposedMetaObject(parameter, this);
        }

        public override int GetHashCode()
        {
            // Delegates to the wrapped value, so wrappers that Equals treats as equal also hash
            // alike.
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ExposedObject eoSecond = obj as ExposedObject;
            // Two wrappers are equal when their wrapped values are equal by static object.Equals;
            // any argument that is not a wrapper, including the raw wrapped value itself, gives
            // false.
            return ((eoSecond != null) && (Equals(Value, eoSecond.Value)));
        }

        public object Value { get; protected set; }

        protected static Expression GetValueExpression(Expression objExposedObjectExpression)
        {
            // Builds ((ExposedObject)expr).Value rather than a constant, so a cached binding reads
            // whatever object the wrapper holds when the rule runs.
            return Expression.Property(Expression.Convert(objExposedObjectExpression, typeof(ExposedObject)), nameof(Value));
        }

        public static bool operator ==(ExposedObject objLeft, ExposedObject objRight)
        {
            // Static object.Equals treats two null operands as equal and one null as unequal, and
            // otherwise calls the Equals override.
            return Equals(objLeft, objRight);
        }

        public static bool operator !=(ExposedObject objLeft, ExposedObject objRight)
        {
            return !Equals(objLeft, objRight);
        }

        /// <summary>
        /// Returns the wrapper typed as object, to be stored in a dynamic variable; T needs a
        /// public parameterless constructor.
        /// </summary>
        public static object New<T>() where T : new()
        {
            return new ExposedObject(new T());
        }

        public static object New(Type objType)
        {
            // Wraps whatever ActivatorEx.CreateInstance returns for objType; a null result makes
            // the constructor throw ArgumentNullException.
            return new ExposedObject(ActivatorEx.CreateInstance(objType));
        }

        public static object From(object objValue)
        {
            // Unlike the constructor, null input yields null instead of throwing.
            return (objValue != null)
                ? new ExposedObject(objValue)
                : default(object);
        }

        /// <summary>
        /// The meta object handed to the DLR; its own Value is the ExposedObject wrapper, and its
        /// base restriction checks only that the expression has the wrapper's exact runtime type.
        /// </summary>
        protected class ExposedMetaObject : DynamicMetaObject
        {
            public ExposedMetaObject(Expression objExpression, ExposedObject objValue)
                : base(objExpression, BindingRestrictions.GetTypeRestriction(objExpression, objValue.GetType()), objValue)
            {
            }

            /// <summary>
            /// A field wins over a property of the same name; the result is converted to
            /// binder.ReturnType, which boxes value types when the call site expects object.
            /// </summary>
            public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
            {
                Type objExposedType = GetExposedObjectType();
                Expression objValueExp = GetValueExpression(Expression);

                Expression objAccessExp;
                {
                    // The search covers public and non-public instance members of the wrapped
                    // value's runtime type; reflection does not return private members that are
                    // declared on base classes.
                    FieldInfo fiInfo = objExposedType.GetField(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

                    if (fiInfo != null)
                    {
                        objAccessExp = Expression.Convert(Expression.Field(Expression.Convert(objValueExp, objExposedType), fiInfo), binder.ReturnType);
                    }
                    else
                    {
                        PropertyInfo piInfo = objExposedType.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

                        objAccessExp = (piInfo != null)
                            ? Expression.Convert(Expression.Property(Expression.Convert(objValueExp, objExposedType), piInfo), binder.ReturnType)
                            : default(Expression);
                    }
                }

                // The added type restriction on the wrapped value lets the DLR reuse this rule
                // only while the wrapper holds an object of the same runtime type; an unknown name
                // throws ArgumentException instead of falling back to the binder.
                return (objAccessExp != null)
                    ? new DynamicMetaObject(objAccessExp, Restrictions.Merge(BindingRestrictions.GetTypeRestriction(objValueExp, objExposedType)))
                    : throw new ArgumentException($"Unable to generate GetMember binding code for the {objExposedType.FullName}.{binder.Name}");
            }

            /// <summary>
            /// Uses the same lookup order as BindGetMember; the incoming value expression is
            /// converted to the member's declared type, so an incompatible value fails with a cast
            /// error when the rule runs.
            /// </summary>
            public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value)
            {
                Type objExposedType = GetExposedObjectType();
                Expression objValueExp = GetValueExpression(Expression);

                Expression objAccessExp;
                {
                    FieldInfo fiInfo = objExposedType.GetField(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

                    if (fiInfo != null)
                    {
                        // Assign yields the stored value, which is converted to binder.ReturnType
                        // and becomes the result of the dynamic assignment.
                        objAccessExp = Expression.Convert(Expression.Assign(Expression.Field(Expression.Convert(objValueExp, objExposedType), fiInfo), Expression.Convert(value.Expression, fiInfo.FieldType)), binder.ReturnType);
                    }
                    else
                    {
                        PropertyInfo piInfo = objExposedType.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

                        objAccessExp = (piInfo != null)
                            ? Expression.Convert(Expression.Assign(Expression.Property(Expression.Convert(objValueExp, objExposedType), piInfo), Expression.Convert(value.Expression, piInfo.PropertyType)), binder.ReturnType)
                            : default(Expression);
                    }
                }

                return (objAccessExp != null)
                    ? new DynamicMetaObject(objAccessExp, Restrictions.Merge(BindingRestrictions.GetTypeRestriction(objValueExp, objExposedType)))
                    : throw new ArgumentException($"Unable to generate SetMember binding code for the {objExposedType.FullName}.{binder.Name}");
            }

            public override DynamicMetaObject BindInvokeMember(InvokeMemberBinder binder, DynamicMetaObject[] args)
            {
                Type objExposedType = GetExposedObjectType();
                Expression objValueExp = GetValueExpression(Expression);

                // The overload is picked by each argument's LimitType, which is the runtime type
                // of the argument, or the static type of its expression when the argument is null.
                MethodInfo miInfo = objExposedType.GetMethod(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, default(Binder), args.Select(larg => larg.LimitType).ToArray(), default(ParameterModifier[]));
                Expression objInvokeExp;

                if (miInfo != null)
                {
                    ParameterInfo[] objParameterInfoArr = miInfo.GetParameters();

                    int iCount = args.Length;
                    Expression[] objarrArgExp = new Expression[iCount];

                    for (int iIndex = 0; iIndex < iCount; iIndex++)
                        objarrArgExp[iIndex] = Expression.Convert(args[iIndex].Expression, objParameterInfoArr[iIndex].ParameterType);

                    // A void call has no value to convert, so it is wrapped in a block ending in
                    // default(ReturnType), for example null for object, which gives the call site
                    // a result.
                    objInvokeExp = (miInfo.ReturnType != typeof(void))
                        ? Expression.Convert(Expression.Call(Expression.Convert(objValueExp, objExposedType), miInfo, objarrArgExp), binder.ReturnType)
                        : Expression.Block(Expression.Call(Expression.Convert(objValueExp, objExposedType), miInfo, objarrArgExp), Expression.Default(binder.ReturnType));
                }
                else
                    objInvokeExp = default(Expression);

                // Beyond the wrapped type, each argument adds a restriction, a null check for a
                // null argument and otherwise its runtime type, so the cached rule is bound again
                // when the argument types change.
                return (objInvokeExp != null)
                    ? new DynamicMetaObject(objInvokeExp, args.Aggregate(Restrictions.Merge(BindingRestrictions.GetTypeRestriction(objValueExp, objExposedType)), (objRestr, larg) => objRestr.Merge((larg.Value == null) ? BindingRestrictions.GetInstanceRestriction(larg.Expression, null) : BindingRestrictions.GetTypeRestriction(larg.Expression, larg.LimitType))))
                    : throw new ArgumentException($"Unable to generate InvokeMember binding code for the {objExposedType.FullName}.{binder.Name}");
            }

            private Type GetExposedObjectType()
            {
                // Unwraps twice: the meta object's Value is the wrapper, and the wrapper's Value
                // is the exposed object.
                return ((ExposedObject)Value).Value.GetType();
            }
        }
    }
}

/*
 * Lets dynamic code reach the fields, properties and methods of a wrapped object, or the static
 * members of a type, including non-public ones. It does this by answering dynamic binding requests
 * with reflection-built expression trees. ExposedObject holds an instance and hands out an
 * ExposedMetaObject; ExposedType holds a Type and hands out an ExposedStaticMetaType. Each binder
 * looks a name up as a field, then as a property, or as a method matched on the runtime argument
 * types. It returns an expression plus restrictions that the runtime uses to cache and reuse the
 * rule, and a name that cannot be resolved makes binding throw ArgumentException.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Wraps a non-null instance so that member access through a dynamic variable is routed to the
    /// wrapped object; instances come only from the static factories because the constructor is
    /// protected.
    /// </summary>
    public class ExposedObject : IDynamicMetaObjectProvider
    {
        /// <summary>
        /// Read afresh through GetValueExpression each time a rule runs; the setter is protected,
        /// so only subclasses can replace the wrapped object.
        /// </summary>
        public object Value { get; protected set; }

        /// <summary>
        /// Rejects null so that GetHashCode and GetExposedObjectType can dereference Value without
        /// a check.
        /// </summary>
        protected ExposedObject(object objValue)
        {
            if (objValue == null)
                throw new ArgumentNullException(nameof(objValue));

            Value = objValue;
        }

        /// <summary>
        /// Called by the dynamic runtime for each operation on a dynamic reference to this wrapper;
        /// parameter is the expression that yields the wrapper inside the rule.
        /// </summary>
        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            return new ExposedMetaObject(parameter, this);
        }

        /// <summary>
        /// Hashes the wrapped object, consistent with Equals, which also compares only the wrapped
        /// values.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Two wrappers are equal when their wrapped objects are equal by the wrapped type's own
        /// Equals, not only when they are the same wrapper instance.
        /// </summary>
        public override bool Equals(object objValue)
        {
            if (!(objValue is ExposedObject objNewExposedObject))
                return false;

            return Equals(Value, objNewExposedObject.Value);
        }

        /// <summary>
        /// Builds the expression that reads Value from the wrapper; the cast is needed because the
        /// binder's expression is usually typed as object.
        /// </summary>
        protected static Expression GetValueExpression(Expression objExposedObjectExpression)
        {
            //(objExposedObjectExpression as ExposedObject).Value
            return Expression.Property(Expression.Convert(objExposedObjectExpression, typeof(ExposedObject)), nameof(Value));
        }

        /// <summary>
        /// Calls the static object.Equals, which returns true for two nulls and false for one null
        /// before calling the overridden Equals, so neither operator recurses into itself.
        /// </summary>
        public static bool operator ==(ExposedObject objLeft, ExposedObject objRight)
        {
            return Equals(objLeft, objRight);
        }

        public static bool operator !=(ExposedObject objLeft, ExposedObject objRight)
        {
            return !Equals(objLeft, objRight);
        }

        /// <summary>
        /// Creates a T with its parameterless constructor and wraps it.
        /// </summary>
        public static object New<T>() where T : new()
        {
            return new ExposedObject(new T());
        }

        /// <summary>
        /// Wraps an instance created by ActivatorEx.CreateInstance; if that returns null, the
        /// constructor throws ArgumentNullException.
        /// </summary>
        public static object New(Type objType)
        {
            return new ExposedObject(ActivatorEx.CreateInstance(objType));
        }

        /// <summary>
        /// Unlike the constructor, maps null to null instead of throwing.
        /// </summary>
        public static object From(object objValue)
        {
            if (objValue == null)
                return null;

            return new ExposedObject(objValue);
        }

        /// <summary>
        /// Meta object whose Value is the ExposedObject itself and whose Expression yields it in
        /// the rule; each Bind method resolves members on the runtime type of the wrapped object.
        /// </summary>
        protected class ExposedMetaObject : DynamicMetaObject
        {
            /// <summary>
            /// The base restriction checks the wrapper's own runtime type, so the rule applies only
            /// while the dynamic receiver is an instance of that exact wrapper class.
            /// </summary>
            public ExposedMetaObject(Expression objExpression, ExposedObject objValue)
                : base(objExpression, BindingRestrictions.GetTypeRestriction(objExpression, objValue.GetType()), objValue)
            {
            }

            /// <summary>
            /// Resolves a read such as d.Count by emitting a field or property access on the
            /// wrapped object cast to its runtime type, then boxed or converted to the binder's
            /// return type.
            /// </summary>
            public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
            {
                var objType = GetExposedObjectType();
                var objValueExpression = GetValueExpression(Expression);

                FieldInfo objField;
                PropertyInfo objProperty;
                Expression objAccessExpression;

                // Fields are tried before properties. With Instance and NonPublic, reflection does
                // not return private members declared on base classes, so those names fall through
                // to the exception.
                if ((objField = objType.GetField(binder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) is not null)
                {
                    //((objType)this.Value).FieldName
                    objAccessExpression =
                    Expression.Convert(
                        Expression.Field(
                            Expression.Convert(objValueExpression, objType),
                            objField),
                        binder.ReturnType);
                }
                else if ((objProperty = objType.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) is not null)
                {
                    //((objType)this.Value).PropertyName
                    objAccessExpression =
                    Expression.Convert(
                        Expression.Property(
                            Expression.Convert(objValueExpression, objType),
                            objProperty),
                        binder.ReturnType);
                }
                else
                {
                    objAccessExpression = null;
                }

                if (objAccessExpression != null)
                {
                    // Adds a type restriction on the wrapped value, so a rule built for one
                    // wrapped type is rebound rather than reused when the same call site later
                    // sees a wrapper around a different type.
                    return new DynamicMetaObject(objAccessExpression, Restrictions.Merge(BindingRestrictions.GetTypeRestriction(objValueExpression, objType)));
                }

                throw new ArgumentException("Unable to generate GetMember binding code for the " + objType.FullName + "." + binder.Name);
            }

            /// <summary>
            /// Resolves an assignment such as d.Count = 5: the incoming value is converted to the
            /// member's declared type, and the assignment's result, which is the assigned value, is
            /// converted to the binder's return type.
            /// </summary>
            public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value)
            {
                var objType = GetExposedObjectType();
                var objValueExpression = GetValueExpression(Expression);

                FieldInfo objField;
                PropertyInfo objProperty;
                Expression objAccessExpression;

                // Same lookup order and visibility as BindGetMember; a property without a setter
                // is still found here and only fails when the assignment expression is built.
                if ((objField = objType.GetField(binder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) is not null)
                {
                    //((objType)this.Value).FieldName = valueForSetMethod
                    objAccessExpression =
                    Expression.Convert(
                        Expression.Assign(
                            Expression.Field(
                                Expression.Convert(objValueExpression, objType),
                                objField),
                            Expression.Convert(value.Expression, objField.FieldType)),
                        binder.ReturnType);
                }
                else if ((objProperty = objType.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) is not null)
                {
                    //((objType)this.Value).PropertyName = valueForSetMethod
                    objAccessExpression =
                    Expression.Convert(
                        Expression.Assign(
                            Expression.Property(
                                Expression.Convert(objValueExpression, objType),
                                objProperty),
                            Expression.Convert(value.Expression, objProperty.PropertyType)),
                        binder.ReturnType);
                }
                else
                {
                    objAccessExpression = null;
                }

                if (objAccessExpression != null)
                {
                    return new DynamicMetaObject(objAccessExpression, Restrictions.Merge(BindingRestrictions.GetTypeRestriction(objValueExpression, objType)));
                }

                throw new ArgumentException("Unable to generate SetMember binding code for the " + objType.FullName + "." + binder.Name);
            }

            /// <summary>
            /// Resolves a call such as d.Run(x, y) to an instance method of the wrapped object's
            /// runtime type.
            /// </summary>
            public override DynamicMetaObject BindInvokeMember(InvokeMemberBinder binder, DynamicMetaObject[] args)
            {
                var objType = GetExposedObjectType();
                var objValueExpression = GetValueExpression(Expression);

                // The overload is chosen from the runtime types of the arguments at bind time; a
                // null argument uses its static type. When nothing matches, the ArgumentException
                // below is thrown.
                var objMethod = objType.GetMethod(
                    binder.Name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    args.Select(larg => larg.LimitType).ToArray(),
                    null);

                Expression objAccessExpression;

                if (objMethod is not null)
                {
                    var objParameterInfos = objMethod.GetParameters();

                    // Each argument expression is converted to the matching parameter type; the
                    // lookup matched exactly args.Length parameters, so the arrays line up index
                    // by index.
                    var iArgumentCount = args.Length;
                    var objArguments = new Expression[iArgumentCount];

                    for (var i = 0; i < iArgumentCount; i++)
                    {
                        objArguments[i] = Expression.Convert(args[i].Expression, objParameterInfos[i].ParameterType);
                    }

                    // For a void method the call is followed by default(binder.ReturnType), so the
                    // dynamic call yields null when that type is object instead of having no
                    // value.
                    if (objMethod.ReturnType != typeof(void))
                    {
                        /* ((objType)this.Value).MethodName(arg1,arg2, ...) */
                        objAccessExpression = Expression.Convert(Expression.Call(Expression.Convert(objValueExpression, objType), objMethod, objArguments), binder.ReturnType);
                    }
                    else
                    {
                        /* ((objType)this.Value).MethodName(arg1,arg2, ...), return null */
                        objAccessExpression =
                        Expression.Block(
                            Expression.Call(Expression.Convert(objValueExpression, objType), objMethod, objArguments),
                            Expression.Default(binder.ReturnType));
                    }
                }
                else
                {
                    objAccessExpression = null;
                }

                if (objAccessExpression != null)
                {
                    // Besides the wrapped type, the rule is tied to each argument's runtime type.
                    // For example, after d.Run(1) binds Run(int), a later d.Run("a") fails the
                    // Int32 restriction and is rebound, which can pick Run(string).
                    return new DynamicMetaObject(objAccessExpression, Restrictions.Merge(BindingRestrictions.GetTypeRestriction(objValueExpression, objType)).Merge(GetArgumentRestrictions(args)));
                }

                throw new ArgumentException("Unable to generate InvokeMember binding code for the " + objType.FullName + "." + binder.Name);
            }

            /// <summary>
            /// Value here is the ExposedObject passed to the constructor, not the wrapped object,
            /// hence the double Value.
            /// </summary>
            private Type GetExposedObjectType()
            {
                return ((ExposedObject)Value).Value.GetType();
            }

            /// <summary>
            /// Ties a rule to the runtime type of each argument, or to null for a null argument.
            /// </summary>
            private static BindingRestrictions GetArgumentRestrictions(DynamicMetaObject[] args)
            {
                // Starts from Empty, so a call with no arguments adds no restriction. A type
                // restriction tests the runtime type and never holds for null, which is why null
                // arguments get an instance restriction instead.
                return args.Aggregate(BindingRestrictions.Empty, (lrestrictions, larg) => lrestrictions.Merge(
                    larg.HasValue && larg.Value == null
                        ? BindingRestrictions.GetInstanceRestriction(larg.Expression, null)
                        : BindingRestrictions.GetTypeRestriction(larg.Expression, larg.LimitType)));
            }
        }
    }

    /// <summary>
    /// Counterpart of ExposedObject for static members: wraps a non-null Type and binds dynamic
    /// reads, writes and calls to that type's static fields, properties and methods.
    /// </summary>
    public class ExposedType : IDynamicMetaObjectProvider
    {
        public Type Type { get; protected set; }

        /// <summary>
        /// Rejects null; From is the public entry point and maps null to null.
        /// </summary>
        protected ExposedType(Type objType)
        {
            if (objType == null)
                throw new ArgumentNullException(nameof(objType));

            Type = objType;
        }

        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            return new ExposedStaticMetaType(parameter, this);
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        /// <summary>
        /// Wrappers are equal when they hold the same Type.
        /// </summary>
        public override bool Equals(object objValue)
        {
            if (!(objValue is ExposedType objNewExposedType))
                return false;

            return Type == objNewExposedType.Type;
        }

        /// <summary>
        /// Reads the Type property from the wrapper in the rule; the restrictions below use it to
        /// tell wrappers of different types apart.
        /// </summary>
        protected static Expression GetTypeExpression(Expression objExposedObjectExpression)
        {
            //(objExposedObjectExpression as ExposedType).Type
            return Expression.Property(Expression.Convert(objExposedObjectExpression, typeof(ExposedType)), nameof(Type));
        }

        /// <summary>
        /// Uses the static object.Equals, so nulls are handled without the operator recursing.
        /// </summary>
        public static bool operator ==(ExposedType objLeft, ExposedType objRight)
        {
            return Equals(objLeft, objRight);
        }

        public static bool operator !=(ExposedType objLeft, ExposedType objRight)
        {
            return !Equals(objLeft, objRight);
        }

        public static object From(Type objType)
        {
            if (objType == null)
                return null;

            return new ExposedType(objType);
        }

        /// <summary>
        /// Meta object for ExposedType. Every wrapper has the same runtime class, so the
        /// constructor's type restriction alone cannot separate wrappers of different types; each
        /// Bind method adds a check on the wrapped Type.
        /// </summary>
        protected class ExposedStaticMetaType : DynamicMetaObject
        {
            public ExposedStaticMetaType(Expression objExpression, ExposedType objValue)
                : base(objExpression, BindingRestrictions.GetTypeRestriction(objExpression, objValue.GetType()), objValue)
            {
            }

            /// <summary>
            /// Resolves a read of a static field or property; a null instance expression marks the
            /// access as static.
            /// </summary>
            public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
            {
                var objType = GetExposedStaticType();

                FieldInfo objField;
                PropertyInfo objProperty;
                Expression objAccessExpression;

                // Without FlattenHierarchy, static members declared on base types are not found
                // here, and the name falls through to the exception.
                if ((objField = objType.GetField(binder.Name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)) is not null)
                {
                    //((objType).FieldName
                    objAccessExpression = Expression.Convert(Expression.Field(null, objField), binder.ReturnType);
                }
                else if ((objProperty = objType.GetProperty(binder.Name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)) is not null)
                {
                    //((objType).PropertyName
                    objAccessExpression = Expression.Convert(Expression.Property(null, objProperty), binder.ReturnType);
                }
                else
                {
                    objAccessExpression = null;
                }

                if (objAccessExpression != null)
                {
                    // Compares the Type read from the wrapper with the Type seen at bind time; for
                    // example, a rule built for a wrapper of Math is skipped for a wrapper of
                    // Console at the same call site.
                    var objRestriction =
                        BindingRestrictions.GetExpressionRestriction(
                            Expression.Equal(
                                GetTypeExpression(Expression),
                                Expression.Constant(objType, typeof(Type))));

                    return new DynamicMetaObject(objAccessExpression, Restrictions.Merge(objRestriction));
                }

                throw new ArgumentException("Unable to generate GetMember binding code for the " + objType.FullName + "." + binder.Name);
            }

            public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value)
            {
                var objType = GetExposedStaticType();

                FieldInfo objField;
                PropertyInfo objProperty;
                Expression objAccessExpression;

                // Converts the value to the member's declared type before assigning; the result is
                // the assigned value converted to the binder's return type.
                if ((objField = objType.GetField(binder.Name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)) is not null)
                {
                    //((objType).FieldName = valueForSetMethod
                    objAccessExpression =
                    Expression.Convert(
                        Expression.Assign(
                            Expression.Field(null, objField),
                            Expression.Convert(value.Expression, objField.FieldType)),
                        binder.ReturnType);
                }
                else if ((objProperty = objType.GetProperty(binder.Name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)) is not null)
                {
                    //((objType).PropertyName = valueForSetMethod
                    objAccessExpression =
                    Expression.Convert(
                        Expression.Assign(
                            Expression.Property(null, objProperty),
                            Expression.Convert(value.Expression, objProperty.PropertyType)),
                        binder.ReturnType);
                }
                else
                {
                    objAccessExpression = null;
                }

                if (objAccessExpression != null)
                {
                    var objRestriction =
                        BindingRestrictions.GetExpressionRestriction(
                            Expression.Equal(
                                GetTypeExpression(Expression),
                                Expression.Constant(objType, typeof(Type))));

                    return new DynamicMetaObject(objAccessExpression, Restrictions.Merge(objRestriction));
                }

                throw new ArgumentException("Unable to generate SetMember binding code for the " + objType.FullName + "." + binder.Name);
            }

            /// <summary>
            /// Resolves a static call, matching the overload on the runtime argument types in the
            /// same way as the instance binder, including how null arguments are typed.
            /// </summary>
            public override DynamicMetaObject BindInvokeMember(InvokeMemberBinder binder, DynamicMetaObject[] args)
            {
                var objType = GetExposedStaticType();

                var objMethod = objType.GetMethod(
                    binder.Name,
                    BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public,
                    null,
                    args.Select(larg => larg.LimitType).ToArray(),
                    null);

                Expression objAccessExpression;

                if (objMethod is not null)
                {
                    var objParameterInfos = objMethod.GetParameters();

                    var iArgumentLength = args.Length;
                    var objArguments = new Expression[iArgumentLength];

                    for (var i = 0; i < iArgumentLength; i++)
                    {
                        // Arguments are converted to parameter types position by position, which
                        // relies on the overload having exactly args.Length parameters.
                        objArguments[i] = Expression.Convert(args[i].Expression, objParameterInfos[i].ParameterType);
                    }

                    // Void methods return default(binder.ReturnType) after the call, so the
                    // dynamic expression still has a value.
                    if (objMethod.ReturnType != typeof(void))
                    {
                        //((objType).MethodName(arg1,arg2, ...)
                        objAccessExpression = Expression.Convert(Expression.Call(null, objMethod, objArguments), binder.ReturnType);
                    }
                    else
                    {
                        //((objType).MethodName(arg1,arg2, ...), return null
                        objAccessExpression =
                        Expression.Block(
                            Expression.Call(null, objMethod, objArguments),
                            Expression.Default(binder.ReturnType));
                    }
                }
                else
                {
                    objAccessExpression = null;
                }

                if (objAccessExpression != null)
                {
                    var objRestriction =
                        BindingRestrictions.GetExpressionRestriction(
                            Expression.Equal(
                                GetTypeExpression(Expression),
                                Expression.Constant(objType, typeof(Type))));

                    // Ties the rule to the wrapped Type and to each argument's runtime type or
                    // null, so a change in either one rebinds the call.
                    return new DynamicMetaObject(objAccessExpression, Restrictions.Merge(objRestriction).Merge(GetArgumentRestrictions(args)));
                }

                throw new ArgumentException("Unable to generate InvokeMember binding code for the " + objType.FullName + "." + binder.Name);
            }

            /// <summary>
            /// Value is the ExposedType given to the constructor.
            /// </summary>
            private Type GetExposedStaticType()
            {
                return ((ExposedType)Value).Type;
            }

            /// <summary>
            /// Ties a rule to the runtime type of each argument, or to null for a null argument.
            /// </summary>
            private static BindingRestrictions GetArgumentRestrictions(DynamicMetaObject[] args)
            {
                // Follows the same rules as the instance binder's helper: an empty argument list
                // yields Empty, and null arguments are matched by identity with null because a
                // type check would fail on them.
                return args.Aggregate(BindingRestrictions.Empty, (lrestrictions, larg) => lrestrictions.Merge(
                    larg.HasValue && larg.Value == null
                        ? BindingRestrictions.GetInstanceRestriction(larg.Expression, null)
                        : BindingRestrictions.GetTypeRestriction(larg.Expression, larg.LimitType)));
            }
        }
    }
}

/*
 * Creates objects by calling constructors through delegates compiled from expression trees rather
 * than through reflection calls. The non-generic CreateInstance overloads get a delegate from the
 * type's data via EnsuredGetSafe and then invoke it. They hand EnsuredGetSafe a factory that calls
 * the matching CompileCreateInstance overload. The parameterless path uses the fixed
 * TypeDataIndex.CreateInstance entry, while the argument path uses an entry keyed by the argument
 * types. The CompileCreateInstance overloads build and compile the trees and can also be called
 * directly.
 */
using System.Linq.Expressions;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore
{
    public static class ActivatorEx
    {
        public static T CreateInstance<T>() where T : new()
        {
            // The new() constraint lets this overload use the runtime activator directly, with no
            // compiled delegate and no type data.
            return Activator.CreateInstance<T>();
        }

        public static object CreateInstance(Type objType)
        {
            // The factory compiles a delegate that boxes a new instance made with the
            // parameterless constructor. Whatever EnsuredGetSafe returns is cast to Func<object>,
            // so any value stored under this index must have that type.
            var func = (Func<object>)(
                objType.GetTypeData().EnsuredGetSafe(TypeDataIndex.CreateInstance, 
                                                     () => CompileCreateInstance(objType)));

            return func();
        }

        public static object CreateInstance(Type objType, params object[] objarrArg)
        {
            // Argument types come from the runtime types of the supplied values, so every argument
            // must be non-null, and the constructor is looked up by those runtime types.
            var objarrArgType = new Type[objarrArg.Length];

            for (var i = 0; i < objarrArg.Length; ++i)
            {
                objarrArgType[i] = objarrArg[i].GetType();
            }

            // The key is built from the name and the argument type list, so that different
            // argument type lists can map to different entries.
            var strID = TypeData.CreateKey("CreateInstance", string.Empty, objarrArgType);

            var func = (Func<object[], object>)(
                objType.GetTypeData().EnsuredGetSafe(
                    strID.ToString(),
                    () => CompileCreateInstance(objType, objarrArgType)));

            return func(objarrArg);
        }

        public static Func<T> CompileCreateInstance<T>() where T : new()
        {
            return () => Activator.CreateInstance<T>();
        }

        public static Func<object> CompileCreateInstance(Type objType)
        {
            if (objType == null)
            {
                throw new ArgumentNullException(nameof(objType));
            }

            return
                Expression.Lambda<Func<object>>(
                    Expression.Convert(
                        Expression.New(objType),
                        typeof(object))).Compile();
        }

        public static Func<T1, TResult> CompileCreateInstance<T1, TResult>(Type objType)
        {
            if (objType == null)
            {
                throw new ArgumentNullException(nameof(objType));
            }

            // GetConstructor returns null when no matching public instance constructor exists, and
            // Expression.New then throws while the tree is being built.
            var objConstructor = objType.GetConstructor(new[] { typeof(T1) });

            var arg1 = Expression.Parameter(typeof(T1));

            return
                Expression.Lambda<Func<T1, TResult>>(
                    Expression.Convert(
                        Expression.New(objConstructor, arg1),
                        typeof(object)),
                    arg1).Compile();
        }

        public static Func<T1, T2, TResult> CompileCreateInstance<T1, T2, TResult>(Type objType)
        {
            if (objType == null)
            {
                throw new ArgumentNullException(nameof(objType));
            }

            var objConstructor = objType.GetConstructor(new[] { typeof(T1), typeof(T2) });

            var arg1 = Expression.Parameter(typeof(T1));
            var arg2 = Expression.Parameter(typeof(T2));

            return
                Expression.Lambda<Func<T1, T2, TResult>>(
                    Expression.Convert(
                        Expression.New(objConstructor, arg1, arg2),
                        typeof(object)),
                    arg1, arg2).Compile();
        }

        public static Func<T1, T2, T3, TResult> CompileCreateInstance<T1, T2, T3, TResult>(Type objType)
        {
            if (objType == null)
            {
                throw new ArgumentNullException(nameof(objType));
            }

            var objConstructor = objType.GetConstructor(new[] { typeof(T1), typeof(T2), typeof(T3) });

            var arg1 = Expression.Parameter(typeof(T1));
            var arg2 = Expression.Parameter(typeof(T2));
            var arg3 = Expression.Parameter(typeof(T3));

            return
                Expression.Lambda<Func<T1, T2, T3, TResult>>(
                    Expression.Convert(
                        Expression.New(objConstructor, arg1, arg2, arg3),
                        typeof(object)),
                    arg1, arg2, arg3).Compile();
        }

        public static Func<T1, T2, T3, T4, TResult> CompileCreateInstance<T1, T2, T3, T4, TResult>(Type objType)
        {
            if (objType == null)
            {
                throw new ArgumentNullException(nameof(objType));
            }

            var objConstructor = objType.GetConstructor(new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) });

            var arg1 = Expression.Parameter(typeof(T1));
            var arg2 = Expression.Parameter(typeof(T2));
            var arg3 = Expression.Parameter(typeof(T3));
            var arg4 = Expression.Parameter(typeof(T4));

            return
                Expression.Lambda<Func<T1, T2, T3, T4, TResult>>(
                    Expression.Convert(
                        Expression.New(objConstructor, arg1, arg2, arg3, arg4),
                        typeof(object)),
                    arg1, arg2, arg3, arg4).Compile();
        }

        /// <summary>
        /// The compiled delegate takes one object array and casts or unboxes each element by
        /// position to its declared type. For the types [int, string] it calls new
        /// T((int)objarrArg[0], (string)objarrArg[1]), so the array passed in must hold at least
        /// that many elements of compatible types.
        /// </summary>
        public static Func<object[], object> CompileCreateInstance(Type objType, params Type[] objarrArgType)
        {
            if (objType == null)
            {
                throw new ArgumentNullException(nameof(objType));
            }

            var objConstructor = objType.GetConstructor(objarrArgType);

            var objLamdaParam = Expression.Parameter(typeof(object[]), "objarrArg");

            var objarrArg = objarrArgType.Select(
                (type, index) => Expression.Convert(Expression.ArrayIndex(objLamdaParam, Expression.Constant(index)), type));

            return (
                Expression.Lambda<Func<object[], object>>(
                    Expression.Convert(
                        Expression.New(objConstructor, objarrArg),
                        typeof(object)),
                    objLamdaParam).Compile());
        }
    }
}

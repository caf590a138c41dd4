/*
 * Dispatches a URI path to a method of TProvider by name. A static constructor, run once per
 * closed TProvider type, compiles a delegate for each method marked with UriPathInvokeAttribute
 * and keys it by the first segment of its path template. The remaining template segments only fix
 * how many string arguments the method takes. Each handler instance creates its own provider, and
 * Handle splits the incoming path, looks up the executor by its first segment, unescapes the other
 * segments and passes them as string arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    public sealed class UriPathHandler<TProvider>
        : IUriPathHandler
        where TProvider: new()
    {
        /// <summary>
        /// Wraps one compiled delegate whose first parameter is the provider and whose other
        /// parameters are strings. The arity is known only at call time, so Invoke picks the
        /// matching Func type by argument count.
        /// </summary>
        private sealed class Executor
        {
            private readonly Delegate _Delegate;

            public Executor(Delegate fnAction)
            {
                _Delegate = fnAction;
            }

            public object Invoke(TProvider objProvider, string[] strarrArg)
            {
                // The argument count from the request must equal the count from the template, or
                // the cast fails with InvalidCastException. For example, a method registered as
                // "/Sum/a/b" and called as "/Sum/1" casts a two-string delegate to a one-string
                // Func. The cast to a Func returning object also succeeds only when the method
                // returns a reference type, because Func is covariant only for reference types.
                switch (strarrArg.Length)
                {
                    case 0: return ((Func<TProvider, object>)_Delegate)(objProvider);
                    case 1: return ((Func<TProvider, string, object>)_Delegate)(objProvider, strarrArg[0]);
                    case 2: return ((Func<TProvider, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1]);
                    case 3: return ((Func<TProvider, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2]);
                    case 4: return ((Func<TProvider, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3]);
                    case 5: return ((Func<TProvider, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4]);
                    case 6: return ((Func<TProvider, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5]);
                    case 7: return ((Func<TProvider, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6]);
                    case 8: return ((Func<TProvider, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7]);
                    case 9: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8]);
                    case 10: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9]);
                    case 11: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10]);
                    case 12: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11]);
                    case 13: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12]);
                    case 14: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12], strarrArg[13]);
                    case 15: return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12], strarrArg[13], strarrArg[14]);
                    // Func has at most 16 parameters, the provider plus 15 strings, so 16 or more
                    // arguments end here.
                    default: throw new ArgumentOutOfRangeException("Length");
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every handler of the same TProvider and filled only by the
        /// static constructor.
        /// </summary>
        private static readonly Dictionary<string, Executor> _MethodNameToExecutorMap = new Dictionary<string, Executor>();
        private readonly TProvider _Provider;

        static UriPathHandler()
        {
            var eType = typeof(TProvider);

            // DeclaredMethods lists only the methods declared on TProvider itself, not inherited
            // ones.
            foreach (var objMethodInfo in eType.GetTypeInfo().DeclaredMethods)
            {
                var objUriInvokeAttribute = (UriPathInvokeAttribute)objMethodInfo.GetCustomAttribute(typeof(UriPathInvokeAttribute));
                if (objUriInvokeAttribute != null)
                {
                    // Example: "/Sum/a/b" splits into "", "Sum", "a" and "b", giving the key "Sum"
                    // and two string parameters; the segment names a and b are not used.
                    var strarrToken = objUriInvokeAttribute.PathTemplate.Split('/');

                    // The template must begin with '/' and have a non-empty second segment.
                    // Otherwise the FormatException is thrown from the static constructor and
                    // surfaces as TypeInitializationException on first use of this closed type.
                    if (strarrToken.Length > 0 && strarrToken[0] == string.Empty
                        && strarrToken.Length > 1 && strarrToken[1] != string.Empty)
                    {
                        var strMethodName = strarrToken[1];
                        // Parameter 0 is the provider instance the method is invoked on; each
                        // remaining template segment adds one string parameter.
                        var eParamList = new List<ParameterExpression>
                        {
                            Expression.Parameter(eType, "Provider")
                        };

                        for (int i = 0; i < strarrToken.Length - 2; ++i)
                        {
                            eParamList.Add(Expression.Parameter(typeof (string), string.Format("Arg{0}", i)));
                        }

                        // Expression.Call throws here unless the method is an instance method
                        // whose parameters are exactly this many strings.
                        var fnLambda = Expression.Lambda(
                            Expression.Call(eParamList[0], objMethodInfo, eParamList.Skip(1)),
                            eParamList).Compile();

                        // Add throws if a second method uses the same key, and this also surfaces
                        // from the static constructor.
                        _MethodNameToExecutorMap.Add(strMethodName, new Executor(fnLambda));
                    }
                    else
                    {
                        throw new FormatException("Expected an absolute path of a format '/MethodName/Argument1/Argument2/ArgumentN' where MethodName is required and Arguments are optional for each UriInvokeAttribute");
                    }
                }
            }
        }

        public UriPathHandler()
        {
            // Each handler owns a fresh provider instance, and the executors invoke methods on it.
            _Provider = Activator.CreateInstance<TProvider>();
        }

        public object Handle(string strAbsolutePath)
        {
            // Example: "/Sum/1/2" yields the key "Sum" and the arguments "1" and "2". A trailing
            // slash, as in "/Sum/1/2/", adds an empty third argument.
            var strarrToken = strAbsolutePath.Split('/');

            if (strarrToken.Length > 0 && strarrToken[0] == string.Empty
                && strarrToken.Length > 1 && strarrToken[1] != string.Empty)
            {
                var strMethodName = strarrToken[1];
                Executor objExecutor;

                if (_MethodNameToExecutorMap.TryGetValue(strMethodName, out objExecutor))
                {
                    // The first two segments (the leading empty string and the method key) are
                    // skipped, and each remaining argument is percent-decoded, so "a%20b" reaches
                    // the method as "a b".
                    return objExecutor.Invoke(_Provider, strarrToken.Skip(2).Select(strArg => Uri.UnescapeDataString(strArg)).ToArray());
                }

                throw new FormatException("Unable to find '" + strMethodName + "' using '" + strAbsolutePath + "' absolute path in the provider '" + typeof(TProvider).FullName + "'");
            }

            throw new FormatException("Expected URI absolute path of a format '/MethodName/Argument1/Argument2/ArgumentN' where MethodName is required and Arguments are optional");
        }
    }
}

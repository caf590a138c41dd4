/*
 * Dispatches URI paths of the form /Method/arg1/.../argN to methods of TProvider that carry
 * UriPathInvokeAttribute. The static constructor runs once per TProvider, reads each attributed
 * method's template and compiles a strongly typed delegate for it, keyed by the template's method
 * segment. Each handler instance creates one TProvider and reuses it for every call. Handle splits
 * the incoming path, unescapes the argument segments and looks up the executor by method name, and
 * the executor then picks the delegate shape from the argument count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
	public sealed class UriPathHandler<TProvider> : IUriPathHandler where TProvider : new()
	{
		sealed class Executor
		{
			readonly Delegate _Delegate;

			public Executor(Delegate fnAction)
			{
				this._Delegate = fnAction;
			}

			public Object Invoke(TProvider objProvider, String[] strarrArg)
			{
				// The array length selects the Func shape, so it must equal the number of String
				// parameters the delegate was compiled with; any other length fails the cast with
				// InvalidCastException. Fifteen is the limit because Func takes at most sixteen
				// inputs: the provider plus fifteen strings.
				switch (strarrArg.Length)
				{
				case 0: return ((Func<TProvider, Object>)this._Delegate)(objProvider);
				case 1: return ((Func<TProvider, String, Object>)this._Delegate)(objProvider, strarrArg[0]);
				case 2: return ((Func<TProvider, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1]);
				case 3: return ((Func<TProvider, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2]);
				case 4: return ((Func<TProvider, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3]);
				case 5: return ((Func<TProvider, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4]);
				case 6: return ((Func<TProvider, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5]);
				case 7: return ((Func<TProvider, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6]);
				case 8: return ((Func<TProvider, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7]);
				case 9: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8]);
				case 10: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9]);
				case 11: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10]);
				case 12: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11]);
				case 13: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12]);
				case 14: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12], strarrArg[13]);
				case 15: return ((Func<TProvider, String, String, String, String, String, String, String, String, String, String, String, String, String, String, String, Object>)this._Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12], strarrArg[13], strarrArg[14]);
				}
				// More than fifteen arguments match no case and end here.
				throw new ArgumentOutOfRangeException("Length");
			}
		}

		/// <summary>
		/// Maps method name to executor; the static constructor fills it once and it is only read
		/// afterwards.
		/// </summary>
		static readonly Dictionary<String, Executor> _MethodNameToExecutorMap;

		readonly TProvider _Provider;

		static UriPathHandler()
		{
			_MethodNameToExecutorMap = new Dictionary<String, Executor>();

			var objType = typeof(TProvider);

			// DeclaredMethods lists only methods declared on TProvider itself, not inherited ones.
			foreach (var objMethodInfo in objType.GetTypeInfo().DeclaredMethods)
			{
				var objUriPathInvokeAttribute = (UriPathInvokeAttribute)objMethodInfo.GetCustomAttribute(typeof(UriPathInvokeAttribute));

				if (objUriPathInvokeAttribute != null)
				{
					// A template such as "/Get/{id}/{name}" splits into "", "Get", "{id}",
					// "{name}". The leading empty segment shows it starts with a slash, the second
					// segment names the method, and only the count of the remaining segments
					// matters.
					var strarrTemplate = objUriPathInvokeAttribute.PathTemplate.Split('/');

					if (strarrTemplate.Length > 0 && strarrTemplate[0] == String.Empty && strarrTemplate.Length > 1 && strarrTemplate[1] != String.Empty)
					{
						var strMethod = strarrTemplate[1];

						var varlistParameters = new List<ParameterExpression>
						{
							Expression.Parameter(objType, "Provider"),
						};

						// Adds one String parameter per segment after the method name, which is
						// two for the example above; the method must take exactly that many String
						// parameters or Expression.Call throws.
						for (var iEdge = 0; iEdge < strarrTemplate.Length - 2; iEdge++)
						{
							varlistParameters.Add(Expression.Parameter(typeof(String), $"Arg{iEdge}"));
						}

						// Lambda infers a Func type from these parameters and the method's return
						// type; the Executor's cast to a Func returning Object succeeds only when
						// that return type is a reference type.
						var objDelegate = Expression.Lambda(
							Expression.Call(varlistParameters[0], objMethodInfo, varlistParameters.Skip(1)),
							varlistParameters
						).Compile();

						// A second method with the same name makes Add throw; like the
						// FormatException below, this escapes the static constructor as
						// TypeInitializationException on first use of the type.
						_MethodNameToExecutorMap.Add(strMethod, new Executor(objDelegate));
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
			// The provider lives as long as this handler, so any state it holds is shared across
			// all calls.
			this._Provider = new TProvider();
		}

		public Object Handle(String strAbsolutePath)
		{
			// "/Get/a%20b/c" yields method "Get" and, after unescaping, the arguments "a b" and
			// "c"; a trailing slash adds an empty argument.
			var strarrTemplate = strAbsolutePath.Split('/');

			if (strarrTemplate.Length > 0 && strarrTemplate[0] == String.Empty && strarrTemplate.Length > 1 && strarrTemplate[1] != String.Empty)
			{
				var strMethod = strarrTemplate[1];

				if (_MethodNameToExecutorMap.TryGetValue(strMethod, out var objExecutor))
				{
					return objExecutor.Invoke(this._Provider, strarrTemplate.Skip(2).Select(strArg => Uri.UnescapeDataString(strArg)).ToArray());
				}

				throw new FormatException($"Unable to find '{strMethod}' using '{strAbsolutePath}' absolute path in the provider '{typeof(TProvider).FullName}'");
			}

			// Paths without a leading slash or with an empty method segment, such as "Get/x" or
			// "//x", end here.
			throw new FormatException("Expected URI absolute path of a format '/MethodName/Argument1/Argument2/ArgumentN' where MethodName is required and Arguments are optional");
		}
	}
}

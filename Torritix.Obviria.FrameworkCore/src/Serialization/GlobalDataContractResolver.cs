/*
 * Maps types to and from data-contract names by writing several semicolon-separated candidate
 * names per type and trying them in order on the way back. TryResolveType emits the
 * assembly-qualified name, the same name without the assembly's simple name, and the known-type
 * resolver's name when it gives one. ResolveName splits the lists, pairs names with namespaces by
 * position and caches each hit in a static map shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
	/// <inheritdoc />
	public sealed class GlobalDataContractResolver : DataContractResolver
	{
		#region Constants

		/// <summary>
		/// A common namespace used with the <see cref="GlobalDataContractResolver"/> to signify that
		/// a type should be resolved with a type only key rather than a hierarchical one.
		/// </summary>
		private const string GLOBAL_SCHEMA_NAMESPACE = "http://global.schema.org/resolver";

		#endregion

		/// <summary>
		/// Keyed by name alone, so once a name is cached it resolves to the same type whatever
		/// namespace is paired with it.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Type> _TypeMap = new ConcurrentDictionary<string, Type>();

		#region Inherited Interface

		/// <inheritdoc />
		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
		{
			var assemblyQualifiedName = type.GetAssemblyQualifiedNameCached();
			var typeNameReplace       = $", {type.Assembly.GetName().Name}";
			// Removes ", AssemblyName" from the qualified name, so for "A.B, Lib" with assembly
			// Lib the short form is "A.B".
			var typeShortName         = assemblyQualifiedName.Replace(typeNameReplace, String.Empty);

			var typeNameBuilder       = new StringBuilder();
			typeNameBuilder.Append(assemblyQualifiedName);
			typeNameBuilder.Append(';');
			typeNameBuilder.Append(typeShortName);

			var typeNamespaceBuilder  = new StringBuilder();
			typeNamespaceBuilder.Append(GLOBAL_SCHEMA_NAMESPACE);
			typeNamespaceBuilder.Append(';');
			typeNamespaceBuilder.Append(GLOBAL_SCHEMA_NAMESPACE);

			// The third pair is added only when the known-type resolver succeeds with both parts,
			// so names and namespaces always have the same count, two or three.
			if (knownTypeResolver.TryResolveType(type, declaredType, knownTypeResolver, out typeName, out typeNamespace))
			{
				if ((typeName != null) && (typeNamespace != null))
				{
					typeNameBuilder.Append(';');
					typeNameBuilder.Append(typeName.Value);

					typeNamespaceBuilder.Append(';');
					typeNamespaceBuilder.Append(typeNamespace.Value);
				}
			}

			var dictionary = new XmlDictionary();
			// The dictionary contains a subset of URI's and type name that uniquely identify the object to the extent that it can be loaded with the binder
			typeName      = dictionary.Add(typeNameBuilder.ToString());
			typeNamespace = dictionary.Add(typeNamespaceBuilder.ToString());

			// Always reports success, even when the known-type resolver could not resolve the
			// type.
			return true;
		}

		/// <inheritdoc />
		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			var typeNameArray      = typeName.Split(';');
			var typeNamespaceArray = typeNamespace.Split(';');

			if (typeNameArray.Length != typeNamespaceArray.Length)
			{
				throw new DataContractResolverException("The number of semi-colon separated type names does not match the number of semi-colon separated namespaces");
			}

			for (var i1 = 0; i1 < typeNameArray.Length; i1++)
			{
				var ns = typeNamespaceArray[i1];
				var id = typeNameArray[i1];

				if (_TypeMap.TryGetValue(id, out var t))
				{
					return t;
				}

				Type type = null;
				// The global namespace marks a name that Type.GetType can load directly, and any
				// other namespace goes to the known-type resolver.
				if (ns == GLOBAL_SCHEMA_NAMESPACE)
				{
					type = Type.GetType(id);
				}
				else
				{
					type = knownTypeResolver.ResolveName(id, ns, declaredType, null);
				}

				if (type != null)
				{
					_TypeMap.TryAdd(id, type);
					return type;
				}
			}

			// Returns null when no candidate loads.
			return null;
		}

		#endregion
	}
}

/*
 * Extension methods on Type that compute reflection results (names, member arrays, constructors,
 * attributes) and pass each computation, under a key, to the TypeData kept for that Type through
 * EnsuredGetSafe, casting what comes back. Each public method fetches or creates the TypeData and
 * forwards to a private overload that takes it. The single-member lookups therefore reuse the same
 * TypeData and search the arrays produced under the list keys. Alongside are lazy iterators over
 * base types, interfaces, nested and declaring types, and a formatter that renders a Type as
 * C#-style text with keyword aliases.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
  public static class System_Type
  {
    /// <summary>
    /// One TypeData per Type, created on first request and held for the process lifetime because
    /// nothing here removes entries. The concurrent map lets several threads ask for the same Type,
    /// and GetOrAdd stores only one TypeData even if its factory runs more than once.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, TypeData> _TypeToTypeDataMap = new ConcurrentDictionary<Type, TypeData>();

    /// <summary>
    /// Every cached call starts here. A null Type makes GetOrAdd throw ArgumentNullException.
    /// </summary>
    public static TypeData GetTypeData(this Type objType)
    {
      return _TypeToTypeDataMap.GetOrAdd(objType, (type) => new TypeData());
    }

    #region Type


    public static string GetFullNameCached(this Type objType)
    {
      return GetFullNameCached(objType, GetTypeData(objType));
    }

    private static string GetFullNameCached(this Type objType, TypeData objTypeData)
    {
      // Builds a FullName-style string: the namespace, '.', the enclosing type names joined by
      // '+', the type's own Name (which keeps the backtick arity, as in List`1), then the
      // bracketed generic arguments.
      return (string)objTypeData.EnsuredGetSafe(TypeDataIndex.GetFullName, () =>
      {
        StringBuilder objBuilder = new StringBuilder();
        objBuilder.Append(objType.Namespace);
        objBuilder.Append('.');
        if (objType.IsNested)
        {
          // Each enclosing name is inserted at the same position, just after the namespace dot, so
          // outer names land in front of inner ones. Example: for N.A.B.C the builder goes from
          // "N." to "N.B+" to "N.A+B+", and appending C yields "N.A+B+C".
          int iIndex = objBuilder.Length;
          for (Type objDeclaringType = objType; objDeclaringType.DeclaringType != null; objDeclaringType = objDeclaringType.DeclaringType)
          {
            objBuilder.Insert(iIndex, '+');
            objBuilder.Insert(iIndex, objDeclaringType.DeclaringType.Name);
          }
        }
        objBuilder.Append(objType.Name);

        if (objType.GetTypeInfo().IsGenericType)
        {
          objBuilder.Append('[');
          int iIndex = 0;
          // The outer loop body runs only once. It writes the first argument, the inner loop
          // writes the rest with commas and leaves iIndex at iEnd, and the outer ++iIndex then
          // ends it. Example: Dictionary<string,int> gives
          // "System.Collections.Generic.Dictionary`2[[System.String],[System.Int32]]".
          for (int iEnd = objType.GetGenericArguments().Length; iIndex < iEnd; ++iIndex)
          {
            // Per https://msdn.microsoft.com/en-us/library/system.type.fullname(v=vs.110).aspx,
            // this is needed for generic types
            AppendGenericArgument(objBuilder, objType, iIndex);
            ++iIndex;
            for (; iIndex < iEnd; ++iIndex)
            {
              objBuilder.Append(',');
              AppendGenericArgument(objBuilder, objType, iIndex);
            }
          }
          objBuilder.Append(']');
        }

        return objBuilder.ToString();
      });
    }

    /// <summary>
    /// Writes one argument as [FullName]. An argument that is itself generic, such as the
    /// List&lt;int&gt; in List&lt;List&lt;int&gt;&gt;, throws NotSupportedException from inside the
    /// name factory.
    /// </summary>
    private static void AppendGenericArgument(StringBuilder objBuilder, Type objType, int iIndex)
    {
      // Per https://msdn.microsoft.com/en-us/library/system.type.fullname(v=vs.110).aspx,
      // this is needed for generic arguments that are of a specific type

      Type objTypeGenericArguments = objType.GetGenericArguments()[iIndex];
      if (!objTypeGenericArguments.GetTypeInfo().IsGenericType)
      {
        objBuilder.Append('[');
        objBuilder.Append(objTypeGenericArguments.FullName);
        objBuilder.Append(']');
      }
      else
      {
        throw new NotSupportedException("Generic arguments for a generic type are not supported");
      }
    }



    public static string GetAssemblyQualifiedNameCached(this Type objType)
    {
      return GetAssemblyQualifiedNameCached(objType, GetTypeData(objType));
    }

    private static string GetAssemblyQualifiedNameCached(this Type objType, TypeData objTypeData)
    {
      // Uses the same layout as the full name, but writes each argument as [FullName, simple
      // assembly name] and appends ", " plus the type's own simple assembly name. Only
      // AssemblyName.Name is used, so version, culture and public key token are left out, unlike
      // Type.AssemblyQualifiedName. Example: List<int> gives
      // "System.Collections.Generic.List`1[[System.Int32, X]], Y", with X and Y the simple names
      // of the assemblies defining Int32 and List`1.
      return (string)objTypeData.EnsuredGetSafe(TypeDataIndex.GetAssemblyQualifiedName, () =>
      {
        StringBuilder objBuilder = new StringBuilder();
        objBuilder.Append(objType.Namespace);
        objBuilder.Append('.');
        if (objType.IsNested)
        {
          int iIndex = objBuilder.Length;
          for (Type objDeclaringType = objType; objDeclaringType.DeclaringType != null; objDeclaringType = objDeclaringType.DeclaringType)
          {
            objBuilder.Insert(iIndex, '+');
            objBuilder.Insert(iIndex, objDeclaringType.DeclaringType.Name);
          }
        }
        objBuilder.Append(objType.Name);

        if (objType.GetTypeInfo().IsGenericType)
        {
          objBuilder.Append('[');
          int iIndex = 0;
          for (int iEnd = objType.GetGenericArguments().Length; iIndex < iEnd; ++iIndex)
          {
            // Per https://msdn.microsoft.com/en-us/library/system.type.fullname(v=vs.110).aspx,
            // this is needed for generic types
            AppendAssemblyQualifiedGenericArgument(objBuilder, objType, iIndex);
            ++iIndex;
            for (; iIndex < iEnd; ++iIndex)
            {
              objBuilder.Append(',');
              AppendAssemblyQualifiedGenericArgument(objBuilder, objType, iIndex);
            }
          }
          objBuilder.Append(']');
        }

        objBuilder.Append(", ");
        objBuilder.Append(objType.GetTypeInfo().Assembly.GetName().Name);

        return objBuilder.ToString();
      });
    }

    private static void AppendAssemblyQualifiedGenericArgument(StringBuilder objBuilder, Type objType, int iIndex)
    {
      // Per https://msdn.microsoft.com/en-us/library/system.type.fullname(v=vs.110).aspx,
      // this is needed for generic arguments that are of a specific type

      Type objTypeGenericArguments = objType.GetGenericArguments()[iIndex];
      if (!objTypeGenericArguments.GetTypeInfo().IsGenericType)
      {
        objBuilder.Append('[');
        objBuilder.Append(objTypeGenericArguments.FullName);
        objBuilder.Append(", ");
        objBuilder.Append(objTypeGenericArguments.GetTypeInfo().Assembly.GetName().Name);
        objBuilder.Append(']');
      }
      else
      {
        throw new NotSupportedException("Generic arguments for a generic type are not supported");
      }
    }



    public static FieldInfo[] GetStaticFieldsCached(this Type objType)
    {
      return GetStaticFieldsCached(objType, GetTypeData(objType));
    }

    private static FieldInfo[] GetStaticFieldsCached(this Type objType, TypeData objTypeData)
    {
      // Walks from the type up the BaseType chain using DeclaredOnly, so each level adds only its
      // own static fields, public and non-public. This includes private statics of base classes,
      // which FlattenHierarchy would not return. The order is most-derived level first. For an
      // interface BaseType is null, so only its own members appear. The do-while always inspects
      // the starting type, and the loop reuses the captured parameter as its cursor.
      return (FieldInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetStaticFields, () =>
      {
        List<FieldInfo> objResult = new List<FieldInfo>();
        do
        {
          objResult.AddRange(objType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
          objType = objType.GetTypeInfo().BaseType;
        } while (objType != null);
        return objResult.ToArray();
      });
    }

    public static PropertyInfo[] GetStaticPropertiesCached(this Type objType)
    {
      return GetStaticPropertiesCached(objType, GetTypeData(objType));
    }

    private static PropertyInfo[] GetStaticPropertiesCached(this Type objType, TypeData objTypeData)
    {
      // Same walk as for static fields, collecting static properties level by level, most-derived
      // first.
      return (PropertyInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetStaticProperties, () =>
      {
        List<PropertyInfo> objResult = new List<PropertyInfo>();
        do
        {
          objResult.AddRange(objType.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
          objType = objType.GetTypeInfo().BaseType;
        } while (objType != null);
        return objResult.ToArray();
      });
    }

    public static MethodInfo[] GetStaticMethodsCached(this Type objType)
    {
      return GetStaticMethodsCached(objType, GetTypeData(objType));
    }

    private static MethodInfo[] GetStaticMethodsCached(this Type objType, TypeData objTypeData)
    {
      // Same walk again for static methods, most-derived level first.
      return (MethodInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetStaticMethods, () =>
      {
        List<MethodInfo> objResult = new List<MethodInfo>();
        do
        {
          objResult.AddRange(objType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
          objType = objType.GetTypeInfo().BaseType;
        } while (objType != null);
        return objResult.ToArray();
      });
    }

    private static FieldInfo GetStaticFieldCached(this Type objType, TypeData objTypeData, string strFieldName)
    {
      // Returns the first static field whose name matches exactly (ordinal, case-sensitive) in the
      // derived-first array, so a field in a derived class wins over a same-named one in a base.
      // Returns null if there is no match.
      return (FieldInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetStaticField", strFieldName).ToString(), () => GetStaticFieldsCached(objType, objTypeData).FirstOrDefault(lobj => lobj.Name == strFieldName));
    }

    private static PropertyInfo GetStaticPropertyCached(this Type objType, TypeData objTypeData, string strPropertyName)
    {
      return (PropertyInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetStaticProperty", strPropertyName).ToString(), () => GetStaticPropertiesCached(objType, objTypeData).FirstOrDefault(lobj => lobj.Name == strPropertyName));
    }

    private static MethodInfo GetStaticMethodCached(this Type objType, TypeData objTypeData, string strMethodName, Type[] objarrArgType)
    {
      // Picks the first static method whose name matches, whose parameter count equals the
      // argument-type count, and whose parameter types are each assignable from the matching
      // argument type. Matching is first-found, not best-fit. Example: for args [typeof(string)],
      // Foo(object) matches because object is assignable from string. If it sits before
      // Foo(string) in the array, Foo(object) is returned.
      return (MethodInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetStaticMethod", strMethodName, objarrArgType).ToString(), () => GetStaticMethodsCached(objType, objTypeData).FirstOrDefault(lobj => lobj.Name == strMethodName &&
                                                                                                                                                                                          lobj.GetParameters().Length == objarrArgType.Length &&
                                                                                                                                                                                          lobj.GetParameters().Select(lobjX => lobjX.ParameterType).Zip(objarrArgType, (lobjParamType, lobjArgType) => lobjParamType.IsAssignableFrom(lobjArgType)).All(lbMatch => lbMatch)));
    }



    public static FieldInfo[] GetInstanceFieldsCached(this Type objType)
    {
      return GetInstanceFieldsCached(objType, GetTypeData(objType));
    }

    private static FieldInfo[] GetInstanceFieldsCached(this Type objType, TypeData objTypeData)
    {
      // Like the static walk but with Instance, so private fields declared by base classes are
      // included, each at its own level, derived first. For classes the chain ends at Object.
      return (FieldInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetInstanceFields, () =>
      {
        List<FieldInfo> objResult = new List<FieldInfo>();
        do
        {
          objResult.AddRange(objType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
          objType = objType.GetTypeInfo().BaseType;
        } while (objType != null);
        return objResult.ToArray();
      });
    }

    public static PropertyInfo[] GetInstancePropertiesCached(this Type objType)
    {
      return GetInstancePropertiesCached(objType, GetTypeData(objType));
    }

    private static PropertyInfo[] GetInstancePropertiesCached(this Type objType, TypeData objTypeData)
    {
      // An overriding property is declared again at the overriding level, so it can appear both
      // there and at the base level that declared it. The derived entry comes first.
      return (PropertyInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetInstanceProperties, () =>
      {
        List<PropertyInfo> objResult = new List<PropertyInfo>();
        do
        {
          objResult.AddRange(objType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
          objType = objType.GetTypeInfo().BaseType;
        } while (objType != null);
        return objResult.ToArray();
      });
    }

    public static MethodInfo[] GetInstanceMethodsCached(this Type objType)
    {
      return GetInstanceMethodsCached(objType, GetTypeData(objType));
    }

    private static MethodInfo[] GetInstanceMethodsCached(this Type objType, TypeData objTypeData)
    {
      // For classes the list ends with Object's instance methods. Overrides come before the base
      // declarations they override.
      return (MethodInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetInstanceMethods, () =>
      {
        List<MethodInfo> objResult = new List<MethodInfo>();
        do
        {
          objResult.AddRange(objType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
          objType = objType.GetTypeInfo().BaseType;
        } while (objType != null);
        return objResult.ToArray();
      });
    }

    private static FieldInfo GetInstanceFieldCached(this Type objType, TypeData objTypeData, string strFieldName)
    {
      // First instance field with exactly this name in the derived-first array, or null.
      return (FieldInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetInstanceField", strFieldName).ToString(), () => GetInstanceFieldsCached(objType, objTypeData).FirstOrDefault(lobj => lobj.Name == strFieldName));
    }

    private static PropertyInfo GetInstancePropertyCached(this Type objType, TypeData objTypeData, string strPropertyName)
    {
      // First instance property with exactly this name, so a derived redeclaration or override is
      // found before the base one; null if none.
      return (PropertyInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetInstanceProperty", strPropertyName).ToString(), () => GetInstancePropertiesCached(objType, objTypeData).FirstOrDefault(lobj => lobj.Name == strPropertyName));
    }

    private static MethodInfo GetInstanceMethodCached(this Type objType, TypeData objTypeData, string strMethodName, Type[] objarrArgType)
    {
      // Same first-match rules as the static method lookup, applied to the instance-method array,
      // where an override is found before the base declaration it overrides.
      return (MethodInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetInstanceMethod", strMethodName, objarrArgType).ToString(), () => GetInstanceMethodsCached(objType, objTypeData).FirstOrDefault(lobj => lobj.Name == strMethodName &&
                                                                                                                                                                                                lobj.GetParameters().Length == objarrArgType.Length &&
                                                                                                                                                                                                lobj.GetParameters().Select(lobjX => lobjX.ParameterType).Zip(objarrArgType, (lobjParamType, lobjArgType) => lobjParamType.IsAssignableFrom(lobjArgType)).All(lbMatch => lbMatch)));
    }



    public static ConstructorInfo[] GetConstructorsCached(this Type objType)
    {
      return GetConstructorsCached(objType, GetTypeData(objType));
    }

    private static ConstructorInfo[] GetConstructorsCached(this Type objType, TypeData objTypeData)
    {
      // Returns only the public instance constructors of this type itself. Static and non-public
      // constructors are not included.
      return (ConstructorInfo[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetConstructors, () => objType.GetConstructors(BindingFlags.Instance | BindingFlags.Public));
    }

    private static ConstructorInfo GetConstructorCached(this Type objType, TypeData objTypeData, Type[] objarrArgType)
    {
      // Matches by parameter count and assignability, just like the method lookups, with no name
      // taking part in the match.
      return (ConstructorInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetConstructor", string.Empty, objarrArgType).ToString(), () => GetConstructorsCached(objType, objTypeData).FirstOrDefault(lobj => lobj.GetParameters().Length == objarrArgType.Length &&
                                                                                                                                                                                                      lobj.GetParameters().Select(lobjX => lobjX.ParameterType).Zip(objarrArgType, (lobjParamType, lobjArgType) => lobjParamType.IsAssignableFrom(lobjArgType)).All(lbMatch => lbMatch)));
    }



    /// <summary>
    /// Unlike the Static and Instance lookups, these three use Type's default public binding.
    /// GetField and GetProperty search public static and instance members, including inherited
    /// public ones, and non-public members are not found. GetProperty throws
    /// AmbiguousMatchException when more than one property has the name.
    /// </summary>
    private static FieldInfo GetFieldCached(this Type objType, TypeData objTypeData, string strFieldName)
    {
      return (FieldInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetField", strFieldName).ToString(), () => objType.GetField(strFieldName));
    }

    private static PropertyInfo GetPropertyCached(this Type objType, TypeData objTypeData, string strPropertyName)
    {
      return (PropertyInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetProperty", strPropertyName).ToString(), () => objType.GetProperty(strPropertyName));
    }

    private static MethodInfo GetMethodCached(this Type objType, TypeData objTypeData, string strMethodName, Type[] objarrArgType)
    {
      // GetMethod(name, types) searches public methods only, binding on the given parameter types
      // rather than the first-assignable rule used above.
      return (MethodInfo)objTypeData.EnsuredGetSafe(TypeData.CreateKey("GetMethod", strMethodName, objarrArgType).ToString(), () => objType.GetMethod(strMethodName, objarrArgType));
    }



    public static IEnumerable<Attribute> GetCustomAttributesCached(this Type objType)
    {
      return GetCustomAttributesCached(objType, GetTypeData(objType));
    }

    private static IEnumerable<Attribute> GetCustomAttributesCached(this Type objType, TypeData objTypeData)
    {
      // With inherit set to false, only attributes placed on this type itself are returned, not
      // those on base classes. Cast is lazy and wraps the stored array again on each call.
      return ((object[])objTypeData.EnsuredGetSafe(TypeDataIndex.GetCustomAttributes, () => objType.GetCustomAttributes(false))).Cast<Attribute>();
    }



    #endregion

    #region Type traversal code



    /// <summary>
    /// Lazily yields the base class chain from the direct base up to Object, excluding the type
    /// itself. It yields nothing for Object or for interfaces.
    /// </summary>
    public static IEnumerable<Type> BaseTypes(this Type objType)
    {
      for (Type objInspect = objType.GetTypeInfo().BaseType; objInspect != null; objInspect = objInspect.GetTypeInfo().BaseType)
      {
        yield return objInspect;
      }
    }

    public static IEnumerable<Type> BaseInterfaces(this Type objType)
    {
      // GetInterfaces already returns every implemented interface as one flat list, including
      // those inherited from base classes and other interfaces. The order of that list is not
      // defined.
      foreach (Type objInterface in objType.GetInterfaces())
      {
        yield return objInterface;
      }
    }

    public static IEnumerable<Type> BaseInterfacesWithSelf(this Type objType)
    {
      var objCurrent = objType;
      yield return objCurrent;

      foreach (Type objInterface in objType.GetInterfaces())
      {
        // First() of the recursive call is its first yield, the interface itself, so no deeper
        // level is visited. The sequence is the type followed by the same flat list as
        // BaseInterfaces.
        objCurrent = BaseInterfacesWithSelf(objInterface).First();
        yield return objCurrent;
      }
    }



    public static IEnumerable<Type> NestedTypes(this Type objType)
    {
      // Yields only types declared directly inside this type, of any accessibility; types nested
      // deeper are not included.
      foreach (TypeInfo objNestedTypeInfo in objType.GetTypeInfo().DeclaredNestedTypes)
      {
        Type objNested = objNestedTypeInfo.AsType();
        yield return objNested;
      }
    }

    public static IEnumerable<Type> DeclaringTypes(this Type objType)
    {
      // Yields the enclosing types from the innermost outwards; the sequence is empty for a
      // top-level type.
      for (Type objInspect = objType.GetTypeInfo().DeclaringType; objInspect != null; objInspect = objInspect.GetTypeInfo().DeclaringType)
      {
        yield return objInspect;
      }
    }



    #endregion

    /// <summary>
    /// Produces C#-like text, for example "System.Collections.Generic.Dictionary&lt;string,
    /// int&gt;". An open generic definition has no GenericTypeArguments, so List&lt;&gt; gives just
    /// "System.Collections.Generic.List".
    /// </summary>
    public static string ToSourceString(this Type objType)
    {
      StringBuilder objBuilder = new StringBuilder();
      BuildTypeString(objBuilder, objType);
      return objBuilder.ToString();
    }


    public static bool IsSubclassOfGenericDefinition(this Type type, Type genericTypeDefinition)
    {
      // Requires a generic type definition such as typeof(List<>). A constructed type like
      // List<int> carries type arguments and is rejected.
      if (!genericTypeDefinition.GetTypeInfo().IsGenericType || genericTypeDefinition.GenericTypeArguments.Length > 0)
      {
        throw new ArgumentException("Expected generic type definition without arguments", nameof(genericTypeDefinition));
      }

      // Only base classes are tested, never the type itself or its interfaces. Example: for class
      // MyList : List<int> the result for List<> is true, while for typeof(List<int>) itself it is
      // false because its only base is Object.
      return type.BaseTypes().Any(item => item.GetTypeInfo().IsGenericType && item.GetGenericTypeDefinition() == genericTypeDefinition);
    }


    private static void BuildTypeString(StringBuilder builder, Type type)
    {
      // Generic types are written from Namespace and Name with the backtick arity cut off, so
      // enclosing type names are dropped for nested generics. Non-generic types go through
      // GetSimplifiedFullName and keep '+' for nesting; arrays are among them, so int[] becomes
      // "System.Int32[]".
      if (type.IsGenericType)
      {
        builder.Append(type.Namespace);
        builder.Append('.');
        int iTickIndex = type.Name.LastIndexOf('`');
        builder.Append(iTickIndex < 0 ? type.Name : type.Name.Substring(0, iTickIndex));

        if (type.GenericTypeArguments.Length > 0)
        {
          builder.Append('<');
          BuildTypeString(builder, type.GenericTypeArguments[0]);
          for (int i = 1; i < type.GenericTypeArguments.Length; i++)
          {
            builder.Append(", ");
            BuildTypeString(builder, type.GenericTypeArguments[i]);
          }

          builder.Append('>');
        }
      }
      else
      {
        builder.Append(type.GetSimplifiedFullName());
      }
    }

    public static string GetSimplifiedFullName(this Type objType)
    {
      // Maps the FullName of Void, Object and the bool, char and numeric primitives to their C#
      // keywords, while IntPtr and UIntPtr get their short names. String and Decimal are not
      // mapped and return their full names. A type with no FullName, such as a generic parameter,
      // falls to default and returns null.
      switch (objType.FullName)
      {
        case "System.Void": return "void";

        case "System.Boolean": return "bool";
        case "System.Byte": return "byte";
        case "System.SByte": return "sbyte";
        case "System.Int16": return "short";
        case "System.UInt16": return "ushort";
        case "System.Int32": return "int";
        case "System.UInt32": return "uint";
        case "System.Int64": return "long";
        case "System.UInt64": return "ulong";
        case "System.IntPtr": return "IntPtr";
        case "System.UIntPtr": return "UIntPtr";
        case "System.Char": return "char";
        case "System.Double": return "double";
        case "System.Single": return "float";

        case "System.Object": return "object";
        default: return objType.FullName;
      }
    }
  }
}

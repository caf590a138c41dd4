/*
 * Caches each method's or constructor's custom attributes in a static dictionary. They are read
 * once with inherit set to false, without attributes from base declarations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_Reflection_MethodBase
    {
        static private readonly Dictionary<MethodBase, IEnumerable<Attribute>> _TypeToAttributesMap = new();

        static public IEnumerable<Attribute> GetCustomAttributesCached(this MethodBase objMethod) =>
            _TypeToAttributesMap.EnsuredGetSafe(objMethod, () => objMethod.GetCustomAttributes<Attribute>(false));
        
    }
}

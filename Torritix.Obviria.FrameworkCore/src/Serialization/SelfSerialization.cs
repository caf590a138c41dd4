using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LambdaExpression = System.Linq.Expressions.Expression;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    /// Initializes on-the-wire serialization for SelfSerializable classes with code generation.
    /// </summary>
    public class SelfSerialization
    {
        #region Members

        /// <summary>
        /// Holds one factory per type, indexed by the id stored in that type's
        /// SELF_SERIALIZABLE_ID. Ids follow assembly and type enumeration order, so they only hold
        /// within the running process.
        /// </summary>
        private static readonly List<Func<ISelfSerializable>> _CreateArray = new List<Func<ISelfSerializable>>();

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the dispatch table for all deserializable types.
        /// </summary>
        public static void Initialize()
        {
            // Only assemblies already loaded at call time are scanned. Each call appends again and
            // reassigns every id.
            foreach (var objAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var objType in objAssembly.GetTypes())
                {
                    var info = objType.GetTypeInfo();
                    if (info.IsInterface || info.IsAbstract)
                    {
                        continue;
                    }

                    // GetInterfaces includes inherited interfaces, so subclasses of a serializable
                    // class are registered too.
                    if (!objType.GetInterfaces().Any(type => type == typeof(ISelfSerializable)))
                    {
                        continue;
                    }

                    // The field must be static and non-public, and declared on each concrete type.
                    // Without BindingFlags.FlattenHierarchy a base class field is not found, and
                    // the type is rejected below.
                    var objField = objType.GetField("SELF_SERIALIZABLE_ID", BindingFlags.Static | BindingFlags.NonPublic);
                    if (objField != null)
                    {
                        // The id is the index that this type's factory is about to take.
                        objField.SetValue(null, _CreateArray.Count);
                    }
                    else
                    {
                        throw new InvalidOperationException("ISelfSerializable objects must declare private static int SELF_SERIALIZABLE_ID = -1");
                    }

                    // Expression.New needs a parameterless constructor, otherwise it throws
                    // ArgumentException during Initialize.
                    var objNew = LambdaExpression.New(objType);
                    var objCast = LambdaExpression.Convert(objNew, typeof(ISelfSerializable));
                    var objLambda = LambdaExpression.Lambda<Func<ISelfSerializable>>(objCast);

                    // Compiled once, so later instances are created without reflection.
                    var objInit = objLambda.Compile();
                    _CreateArray.Add(objInit);
                }
            }
        }
        #endregion

        /// <summary>
        /// Indicates whether serialization uses integer class identifiers or string names. Use of
        /// integer identifiers performs better and lowers size of serialized data, but should not
        /// be used across compiled software versions to avoid compatibility issues.
        /// </summary>
        public static bool IsUsingSerializableId
        {
            get { return false; }
        }

        /// <summary>
        /// Creates an instance of a deserializable object and returns it to the caller.
        /// </summary>
        /// <param name="iSelfId">The identifier of the type, as assigned in Initialize.</param>
        /// <returns>An instance of an ISelfSerializable object.</returns>
        internal static ISelfSerializable CreateInstance(Int32 iSelfId)
        {
            if (_CreateArray == null)
            {
                throw new InvalidOperationException("SelfSerialization.Initialize() must be called before having any serialization or deserialization operation");
            }

            // iSelfId must be an id assigned by Initialize. Any other value throws
            // ArgumentOutOfRangeException.
            return _CreateArray[iSelfId].Invoke();
        }
    }
}

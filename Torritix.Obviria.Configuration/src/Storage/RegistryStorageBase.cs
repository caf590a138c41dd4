/*
 * Stores typed config values and serialized metadata as registry values, while a derived class
 * supplies the actual registry access through three abstract members. DoSetValue turns each value
 * into one registry kind: DWord or QWord for numbers, String for text-like values, enums and null,
 * MultiString for arrays, and Binary for metadata. DoTryGetValue reads the raw value back and
 * reverses that mapping, with the help of the two case maps. Both value and metadata paths are the
 * root key plus the caller's full key, and metadata gets a suffix. Missing values are detected by
 * passing a sentinel default to GetRegistryValue and checking whether it comes back unchanged.
 */
using System;
using System.IO;
using System.Reflection;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Reflection;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Stores config values and metadata as registry values under a root key. Each CLR type maps to
    /// a fixed registry kind, and DoTryGetValue must reverse the mapping used by DoSetValue.
    /// </summary>
    public abstract class RegistryStorageBase : ConfigStorage
    {
        #region Private Constants

        /// <summary>
        /// A sentinel string stored for null values and null array items, so a stored null is not
        /// confused with a missing value.
        /// </summary>
        private const string NULL_VALUE = "NULL-B27CDAF2-8694-4580-90EE-C1D6FB311A96";
        /// <summary>
        /// Passed as the default to the read call, so that getting it back means the value is
        /// missing.
        /// </summary>
        private const string DEFAULT_VALUE = "DEFAULT-D5A6142A-B230-413C-BEEF-6889DCB4B170";

        #endregion

        #region Private Static Data Members

        /// <summary>
        /// The position in this list is the case number used in DoTryGetValue's single-value
        /// switch. Changing the order breaks that mapping.
        /// </summary>
        private static readonly CaseMap<Type> _SingleValueTypeCaseMap = new CaseMap<Type>(
            typeof(UInt32),
            typeof(UInt64),
            typeof(IntPtr),
            typeof(UIntPtr),
            typeof(Single),
            typeof(Double),
            typeof(DateTime),
            typeof(TimeSpan)
        );

        /// <summary>
        /// The position in this list is the case number for the array element parsers in
        /// DoTryGetValue, for example String at 14. Reordering breaks that mapping.
        /// </summary>
        private static readonly CaseMap<Type> _ArrayValueTypeCaseMap = new CaseMap<Type>(
            typeof(Boolean),
            typeof(Byte),
            typeof(SByte),
            typeof(Int16),
            typeof(UInt16),
            typeof(Int32),
            typeof(Char),
            typeof(Single),
            typeof(UInt32),
            typeof(Int64),
            typeof(UInt64),
            typeof(Double),
            typeof(IntPtr),
            typeof(UIntPtr),
            typeof(String),
            typeof(DateTime),
            typeof(TimeSpan)
        );

        #endregion

        #region Protected Nested Types

        /// <summary>
        /// The numbers match Microsoft.Win32.RegistryValueKind, including None as -1. This class
        /// passes only String, Binary, DWord, MultiString and QWord to SetRegistryValue.
        /// </summary>
        protected enum LocalRegistryValueKind
        {
            None = -1,
            Unknown = 0,
            String = 1,
            ExpandString = 2,
            Binary = 3,
            DWord = 4,
            MultiString = 7,
            QWord = 11
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Set once in the constructor and used as the prefix of every value and metadata path.
        /// </summary>
        private readonly string _RootKey;

        #endregion

        #region Protected Abstract Methods

        /// <summary>
        /// This member must return defaultValue unchanged when the value is absent, because both
        /// readers detect a missing value by comparing against it. A null return would throw at
        /// their Equals call.
        /// </summary>
        protected abstract object GetRegistryValue(string compositePath, object defaultValue);
        /// <summary>
        /// The value is already converted by the caller. For DWord it may be a boxed Boolean, Byte,
        /// SByte, Int16, UInt16, Int32 or Char, not only Int32. MultiString gets a String[] and
        /// Binary gets a Byte[].
        /// </summary>
        protected abstract void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType);
        /// <summary>
        /// Used for both value paths and metadata paths. Removing one of them leaves the other in
        /// place.
        /// </summary>
        protected abstract void DeleteRegistryValue(string compositePath);

        #endregion

        #region Constructors

        protected RegistryStorageBase(string rootKey)
        {
            // The trailing separator is trimmed, and composite paths are formed by plain
            // concatenation. A fullKey is therefore expected to start with its own separator.
            _RootKey = (string)new Path<BackSlash>(rootKey).TrimEnd();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Because the method is sealed, derived storages cannot add their own flushing either.
        /// </summary>
        internal sealed override void Flush()
        {
            // The system registry API does not require flushing
        }

        /// <summary>
        /// The answer has to agree with what DoSetValue and DoTryGetValue can convert. For example,
        /// int[] and int? are accepted, but int?[], int[][] and Decimal are rejected, because
        /// Nullable&lt;int&gt;, int[] and Decimal are not primitive.
        /// </summary>
        protected sealed override Boolean CanStore<T>()
        {
            // Primitive types include IntPtr and UIntPtr. Enums are accepted here, but as array
            // elements they have no entry in the array case map.
            Boolean IsValid(Type argType)
            {
                TypeInfo argTypeInfo = argType.GetTypeInfo();
                return argTypeInfo.IsPrimitive
                    || argTypeInfo.IsEnum
                    || argType == typeof(String)
                    || argType == typeof(DateTime)
                    || argType == typeof(TimeSpan);
            }

            Type type = typeof(T);

            // The element type goes through the same IsValid check. Nested arrays therefore fail,
            // since an array type is not primitive.
            if (IsValid(type) || (type.IsArray && type.HasElementType && IsValid(type.GetElementType())))
            {
                return true;
            }

            // Nullable<T> is accepted only when its single argument passes IsValid, so int? is
            // stored but Nullable<Guid> is not.
            if (type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                Type[] genericArguments = type.GetGenericArguments();

                // We assume that generic arguments < 1 or > 1 would not be legal for Nullable<T>
                if (genericArguments.Length == 1)
                {
                    return IsValid(genericArguments[0]);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the value is missing. Otherwise it returns true with a converted
        /// value, or it throws when the stored kind does not fit T.
        /// </summary>
        protected sealed override Boolean DoTryGetValue<T>(String fullKey, out T value)
        {
            String compositePath = GetValueCompositePath(fullKey);
            // DEFAULT_VALUE comes back only when GetRegistryValue keeps its contract for absent
            // values.
            Object registryValue = GetRegistryValue(compositePath, DEFAULT_VALUE);

            // The sentinel is compared as a reference-free string Equals, so a stored string with
            // the same text would also read as missing.
            if (registryValue.Equals(DEFAULT_VALUE))
            {
                value = default(T);
                return false;
            }

            Type requestedType = typeof(T);

            // Arrays are stored as MultiString. A plain String is valid only as the null sentinel.
            if (requestedType.IsArray && requestedType.HasElementType)
            {
                Type elementType = requestedType.GetElementType();

                switch (registryValue)
                {
                    // The array itself was stored as null, so an array T reads back as null.
                    case String stringValue when stringValue == NULL_VALUE:
                        value = default(T);
                        break;
                    case String stringValue:
                        throw new StorageIntegrityException($"Unexpected string value '{stringValue}' for the array of '{elementType.FullName}' types");
                    // A MultiString comes back as String[]. The result array has the exact
                    // requested element type and length.
                    case String[] stringValueArray:
                    {
                        Array arrayValue = Array.CreateInstance(elementType, stringValueArray.Length);
                        // With zero items no parser is chosen, so an empty stored list returns an
                        // empty array even for an element type with no case.
                        if (stringValueArray.Length > 0)
                        {
                            Func<String, Object> convertFunc;
                            // A case number with no matching case goes to default, where only
                            // enums can still be parsed.
                            switch (_ArrayValueTypeCaseMap[elementType])
                            {
                                case 0:
                                    // These parsers use the current culture, like the
                                    // Convert.ToString calls in DoSetValue. A list written under
                                    // one culture may not parse under another. For example, 1.5
                                    // written as "1,5" cannot be read back under a culture that
                                    // uses a dot as the decimal separator.
                                    convertFunc = item => Boolean.Parse(item);
                                    break;
                                case 1:
                                    convertFunc = item => Byte.Parse(item);
                                    break;
                                case 2:
                                    convertFunc = item => SByte.Parse(item);
                                    break;
                                case 3:
                                    convertFunc = item => Int16.Parse(item);
                                    break;
                                case 4:
                                    convertFunc = item => UInt16.Parse(item);
                                    break;
                                case 5:
                                    convertFunc = item => Int32.Parse(item);
                                    break;
                                case 6:
                                    convertFunc = item => Char.Parse(item);
                                    break;
                                case 7:
                                    convertFunc = item => Single.Parse(item);
                                    break;
                                case 8:
                                    convertFunc = item => UInt32.Parse(item);
                                    break;
                                case 9:
                                    convertFunc = item => Int64.Parse(item);
                                    break;
                                case 10:
                                    convertFunc = item => UInt64.Parse(item);
                                    break;
                                case 11:
                                    convertFunc = item => Double.Parse(item);
                                    break;
                                case 12:
                                    // IntPtr and UIntPtr array items are parsed as 64-bit values,
                                    // since DoSetValue writes them with Convert.ToString at
                                    // the full pointer width.
                                    convertFunc = item => new IntPtr(Int64.Parse(item));
                                    break;
                                case 13:
                                    // On a 32-bit process, constructing the pointer from a 64-bit
                                    // number throws OverflowException when the value does not fit.
                                    convertFunc = item => new UIntPtr(UInt64.Parse(item));
                                    break;
                                case 14:
                                    // Items equal to the null sentinel become null, so a string
                                    // array keeps its null entries. A real string with the
                                    // sentinel's text also comes back as null.
                                    convertFunc = item => item != NULL_VALUE ? ConvertEx.ChangeType((Object)item, elementType) : null;
                                    break;
                                case 15:
                                    // The "s" text written by DoSetValue has no offset, so the
                                    // parsed DateTime has Kind Unspecified.
                                    convertFunc = item => DateTime.Parse(item);
                                    break;
                                case 16:
                                    // This parses the layout written by DoSetValue. For example,
                                    // "-0.01:00:00.0000000" becomes minus one hour.
                                    convertFunc = item => TimeSpan.Parse(item);
                                    break;
                                default:
                                    if (elementType.GetTypeInfo().IsEnum)
                                    {
                                        // Convert.ToString writes an enum by name, and Enum.Parse
                                        // accepts names, comma-joined flag names and plain
                                        // numbers.
                                        convertFunc = item => Enum.Parse(elementType, item);
                                        break;
                                    }
                                    // Every type CanStore accepts as an element has a case above,
                                    // because there are 14 primitives plus String, DateTime and
                                    // TimeSpan. Only types CanStore rejects can get here.
                                    throw new ArgumentOutOfRangeException("elementType");
                            }

                            // A malformed item throws from its parser, and the whole read fails
                            // with no partial array returned.
                            for (Int32 i = 0; i < stringValueArray.Length; ++i)
                            {
                                arrayValue.SetValue(convertFunc(stringValueArray[i]), i);
                            }
                        }
                        // The cast goes through Object because a generic T cannot be cast directly
                        // from Array.
                        value = (T)(Object)arrayValue;
                    }
                    break;

                    default:
                        // Any other raw type, such as an Int32 from a DWord or a Byte[], means the
                        // stored kind does not match an array request.
                        throw new StorageIntegrityException("Unexpected '" + registryValue.GetType().FullName + "' registry type");
                }
            }
            else
            {
                Object convertedValue;
                // This is non-null only when T is Nullable<X>. In that case the case map is
                // indexed by X, so UInt32? uses case 0.
                Type underlyingType = Nullable.GetUnderlyingType(requestedType);
                // Selector -1 has no case and falls to default, which yields null. For example, an
                // int? saved as null reads NULL_VALUE, takes -1, and comes back as null.
                switch (underlyingType != null && registryValue.Equals(NULL_VALUE) ? -1 : _SingleValueTypeCaseMap[underlyingType ?? requestedType])
                {
                    case 0:
                        // A DWord comes back as Int32, so the bits are reinterpreted. For example,
                        // -1 becomes UInt32.MaxValue, which reverses the cast in DoSetValue.
                        convertedValue = (UInt32)(Int32)registryValue;
                        break;
                    case 1:
                        // A QWord comes back as Int64, and the unchecked cast reinterprets the
                        // bits. For example, -1 becomes UInt64.MaxValue.
                        convertedValue = (UInt64)(Int64)registryValue;
                        break;
                    case 2:
                        // The pointer width of the reading process picks the unboxing type. A
                        // QWord written by a 64-bit process and read on 32 bits fails this unbox
                        // with InvalidCastException.
                        switch (IntPtr.Size)
                        {
                            case 4:
                                convertedValue = new IntPtr((Int32)registryValue);
                                break;
                            case 8:
                                convertedValue = new IntPtr((Int64)registryValue);
                                break;
                            default:
                                throw new InvalidOperationException($"Unexpected IntPtr.Size of {IntPtr.Size}");
                        }
                        break;
                    case 3:
                        switch (UIntPtr.Size)
                        {
                            case 4:
                                // This reverses the write, where a 32-bit UIntPtr was cast to
                                // Int32 before storing.
                                convertedValue = new UIntPtr((UInt32)(Int32)registryValue);
                                break;
                            case 8:
                                convertedValue = new UIntPtr((UInt64)(Int64)registryValue);
                                break;
                            default:
                                throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                        }
                        break;
                    case 4:
                        // Float and double are stored by their bit patterns in a DWord or QWord.
                        // For example, 1.0f is stored as 0x3F800000 and read back bit for bit.
                        convertedValue = BitConverter.ToSingle(BitConverter.GetBytes((Int32)registryValue), 0);
                        break;
                    case 5:
                        // This is the same bit reinterpretation as for Single, on 64 bits. For
                        // example, 1.0 is stored as 0x3FF0000000000000.
                        convertedValue = BitConverter.ToDouble(BitConverter.GetBytes((Int64)registryValue), 0);
                        break;
                    case 6:
                        // This parses the sortable "s" text written by DoSetValue, for example
                        // "2000-01-02T03:04:05".
                        convertedValue = DateTime.Parse((String)registryValue);
                        break;
                    case 7:
                        convertedValue = TimeSpan.Parse((String)registryValue);
                        break;
                    default:
                        // Any type not in the map, such as Int32, Boolean, String or an enum, is
                        // handed to ConvertEx.ChangeType as read, apart from the null sentinel.
                        convertedValue = registryValue.Equals(NULL_VALUE) ? null : registryValue;
                        break;
                }

                // For types with no case above, such as Int16, Boolean or Char, this call is the
                // only conversion from whatever GetRegistryValue returned.
                value = (T)ConvertEx.ChangeType(convertedValue, typeof(T));
            }

            return true;
        }

        /// <summary>
        /// Picks a registry kind from the runtime value. Integers up to 32 bits, Char, Boolean and
        /// Single go to DWord. Int64, UInt64 and Double go to QWord. Pointers follow the process
        /// width. String, DateTime, TimeSpan, enums and null are stored as String. Arrays become a
        /// MultiString, or the null sentinel when the array is null.
        /// </summary>
        protected sealed override void DoSetValue<T>(String fullKey, T value)
        {
            String compositePath = GetValueCompositePath(fullKey);
            Type valueType = typeof(T);

            // Boxing a Nullable<T> gives either the underlying value or null. An int? holding 5 is
            // therefore stored exactly like an int 5, and an empty one takes the null case.
            Object argValue = value;

            if (valueType.IsArray && valueType.HasElementType)
            {
                // A null array is stored as the plain sentinel String. DoTryGetValue's array
                // branch recognises it and returns null.
                if (argValue != null)
                {
                    Array arrayValue = (Array)argValue;
                    String[] convertedValue = new String[arrayValue.Length];
                    for (Int32 i = 0; i < arrayValue.Length; ++i)
                    {
                        Object item = arrayValue.GetValue(i);
                        if (item is DateTime)
                        {
                            // "s" is the sortable pattern with no fraction and no time zone, for
                            // example "2000-01-02T03:04:05". Sub-second precision and Kind are not
                            // kept.
                            convertedValue[i] = ((DateTime)item).ToString("s");
                        }
                        else if (item is TimeSpan)
                        {
                            // A fixed round-trippable layout, for example 1 day and 2 hours gives
                            // "1.02:00:00.0000000".
                            convertedValue[i] = ((TimeSpan)item).ToString((TimeSpan)item < TimeSpan.Zero ? "\\-d\\.hh\\:mm\\:ss\\.fffffff" : "d\\.hh\\:mm\\:ss\\.fffffff");
                        }
                        else if (item != null)
                        {
                            // Convert.ToString uses the current culture for numbers and gives the
                            // name for enums. The parsers in DoTryGetValue must see the same
                            // culture to read this back.
                            convertedValue[i] = Convert.ToString(item);
                        }
                        else
                        {
                            // Null items can only occur for reference-type elements such as
                            // String. They are written as the sentinel so that they read back as
                            // null.
                            convertedValue[i] = NULL_VALUE;
                        }
                    }

                    // Every element type becomes text in one MultiString, so the element type is
                    // not recorded. The reader takes it from the requested T.
                    SetRegistryValue(compositePath, convertedValue, LocalRegistryValueKind.MultiString);
                }
                else
                {
                    SetRegistryValue(compositePath, NULL_VALUE, LocalRegistryValueKind.String);
                }
            }
            else
            {
                Object convertedValue;
                LocalRegistryValueKind valueKind;

                // A boxed enum does not match the Int32 or other integer patterns, so enums fall
                // through to the Enum case.
                switch (argValue)
                {
                    case Boolean booleanValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        // Boolean, Byte, SByte, Int16, UInt16 and Char are passed in their own
                        // boxed type under the DWord kind. Reading them back depends on
                        // ConvertEx.ChangeType.
                        convertedValue = booleanValue;
                        break;
                    case Byte byteValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        convertedValue = byteValue;
                        break;
                    case SByte sByteValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        convertedValue = sByteValue;
                        break;
                    case Int16 int16Value:
                        valueKind = LocalRegistryValueKind.DWord;
                        convertedValue = int16Value;
                        break;
                    case UInt16 uInt16Value:
                        valueKind = LocalRegistryValueKind.DWord;
                        convertedValue = uInt16Value;
                        break;
                    case Int32 int32Value:
                        valueKind = LocalRegistryValueKind.DWord;
                        convertedValue = int32Value;
                        break;
                    case Char charValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        convertedValue = charValue;
                        break;
                    case Single singleValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        // The float's bits are reinterpreted as Int32. For example, 1.0f becomes
                        // 0x3F800000, which DoTryGetValue case 4 reverses.
                        convertedValue = BitConverter.ToInt32(BitConverter.GetBytes(singleValue), 0);
                        break;
                    case UInt32 uInt32Value:
                        valueKind = LocalRegistryValueKind.DWord;
                        // Unsigned values are cast unchecked to the signed registry type.
                        // DoTryGetValue casts them back.
                        convertedValue = (Int32)uInt32Value;
                        break;
                    case Int64 int64Value:
                        valueKind = LocalRegistryValueKind.QWord;
                        convertedValue = int64Value;
                        break;
                    case UInt64 uInt64Value:
                        valueKind = LocalRegistryValueKind.QWord;
                        // An unchecked reinterpretation: UInt64.MaxValue is stored as -1 and
                        // restored by DoTryGetValue case 1.
                        convertedValue = (Int64)uInt64Value;
                        break;
                    case Double doubleValue:
                        valueKind = LocalRegistryValueKind.QWord;
                        convertedValue = BitConverter.ToInt64(BitConverter.GetBytes(doubleValue), 0);
                        break;
                    case IntPtr intPtrValue:
                        // The width of the writing process picks DWord or QWord, and the reader
                        // expects the width of its own process.
                        switch (IntPtr.Size)
                        {
                            case 4:
                                valueKind = LocalRegistryValueKind.DWord;
                                convertedValue = intPtrValue.ToInt32();
                                break;
                            case 8:
                                valueKind = LocalRegistryValueKind.QWord;
                                convertedValue = intPtrValue.ToInt64();
                                break;
                            default:
                                throw new InvalidOperationException($"Unexpected IntPtr.Size of {IntPtr.Size}");
                        }
                        break;
                    case UIntPtr uIntPtrValue:
                        switch (UIntPtr.Size)
                        {
                            case 4:
                                valueKind = LocalRegistryValueKind.DWord;
                                // On 32 bits the unsigned value is reinterpreted as Int32. For
                                // example, UInt32.MaxValue is stored as -1.
                                convertedValue = (Int32)uIntPtrValue.ToUInt32();
                                break;
                            case 8:
                                valueKind = LocalRegistryValueKind.QWord;
                                convertedValue = (Int64)uIntPtrValue.ToUInt64();
                                break;
                            default:
                                throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                        }
                        break;
                    case String stringValue:
                        valueKind = LocalRegistryValueKind.String;
                        convertedValue = stringValue;
                        break;
                    case DateTime dateTimeValue:
                        valueKind = LocalRegistryValueKind.String;
                        convertedValue = dateTimeValue.ToString("s");
                        break;
                    case TimeSpan timeSpanValue:
                        valueKind = LocalRegistryValueKind.String;
                        // Custom TimeSpan formats never print a sign, so a literal minus is
                        // prefixed for negative values. For example, minus one hour gives
                        // "-0.01:00:00.0000000".
                        convertedValue = timeSpanValue.ToString(timeSpanValue < TimeSpan.Zero ? "\\-d\\.hh\\:mm\\:ss\\.fffffff" : "d\\.hh\\:mm\\:ss\\.fffffff");
                        break;
                    // Enums are stored by name. On read, they rely on ConvertEx.ChangeType to turn
                    // the string back into the enum.
                    case Enum enumValue:
                        valueKind = LocalRegistryValueKind.String;
                        convertedValue = enumValue.ToString();
                        break;
                    // Reached for a null reference value or an empty Nullable<T>. Both are stored
                    // as the sentinel string.
                    case null:
                        valueKind = LocalRegistryValueKind.String;
                        convertedValue = NULL_VALUE;
                        break;

                    default:
                        // Reached for types with no case, such as Decimal or Guid, which CanStore
                        // also rejects.
                        throw new StorageIntegrityException($"Unexpected value type '{valueType.FullName}'");
                }

                SetRegistryValue(compositePath, convertedValue, valueKind);
            }
        }

        /// <summary>
        /// Only the value is deleted. Its ".Metadata" sibling stays until DoRemoveMetadata is
        /// called.
        /// </summary>
        protected sealed override void DoRemoveValue(String fullKey)
        {
            String compositePath = GetValueCompositePath(fullKey);
            DeleteRegistryValue(compositePath);
        }

        /// <summary>
        /// Metadata is a Binary value holding a type name followed by the metadata's own serialized
        /// data. The type name is used to create the right ConfigMetadata subclass before it
        /// deserializes itself.
        /// </summary>
        protected override Boolean DoTryGetMetadata(String fullKey, out ConfigMetadata metadata)
        {
            String compositePath = GetMetadataCompositePath(fullKey);
            Object registryValue = GetRegistryValue(compositePath, DEFAULT_VALUE);

            if (registryValue.Equals(DEFAULT_VALUE))
            {
                metadata = null;
                return false;
            }

            // The layout is the type's assembly-qualified name, as a BinaryWriter length-prefixed
            // string, followed by the metadata's own serialized form. It must match DoSetMetadata.
            using (MemoryStream memoryStream = new MemoryStream((byte[])registryValue))
            {
                using (BinaryReader memoryReader = new BinaryReader(memoryStream))
                {
                    Type metadataType = TypeEx.GetType(memoryReader.ReadString());
                    metadata = (ConfigMetadata)ActivatorEx.CreateInstance(metadataType);

                    // The deserializer continues on the same stream, from the position after the
                    // type name that ReadString consumed.
                    BinaryDeserializer deserializer = new BinaryDeserializer(memoryStream);
                    metadata.Deserialize(deserializer);

                    return true;
                }
            }
        }

        /// <summary>
        /// Writes the type name first and the serialized metadata after it, then stores the whole
        /// buffer as a single Binary value.
        /// </summary>
        protected override void DoSetMetadata(String fullKey, ConfigMetadata metadata)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter memoryWriter = new BinaryWriter(memoryStream))
                {
                    String metadataAssemblyQualifiedName = FrameworkCore.ObjectExtension.System_Type.GetAssemblyQualifiedNameCached(metadata.GetType());
                    memoryWriter.Write(metadataAssemblyQualifiedName);
                    // The writer is flushed before the serializer shares the stream, so the type
                    // name comes first.
                    memoryWriter.Flush();

                    BinarySerializer serializer = new BinarySerializer(memoryStream);
                    metadata.Serialize(serializer);

                    memoryStream.Flush();

                    // ToArray copies the whole written buffer whatever the stream position is, so
                    // both the type name and the serializer's output are included.
                    Byte[] binaryValue = memoryStream.ToArray();

                    String compositePath = GetMetadataCompositePath(fullKey);
                    SetRegistryValue(compositePath, binaryValue, LocalRegistryValueKind.Binary);
                }
            }
        }

        protected override void DoRemoveMetadata(String fullKey)
        {
            String compositePath = GetMetadataCompositePath(fullKey);
            DeleteRegistryValue(compositePath);
        }

        #endregion

        #region Private Methods

        private String GetValueCompositePath(String fullKey)
        {
            // Plain concatenation with no separator added. For example, the root "Software\App"
            // with the fullKey "\Section\Key" gives "Software\App\Section\Key".
            return _RootKey + fullKey;
        }

        private String GetMetadataCompositePath(String fullKey)
        {
            // Metadata lives in a sibling value with a ".Metadata" suffix. A key that itself ends
            // in ".Metadata" would collide with it.
            return _RootKey + fullKey + ".Metadata";
        }

        #endregion
    }
}

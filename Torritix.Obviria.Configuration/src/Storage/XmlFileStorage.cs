/*
 * Persists configuration in an XML tree held in memory and written to a file. Each full key
 * becomes a Path<BackSlash> whose parts name nested Group elements and a final Property element. A
 * Property holds one Value or one ValueList, plus an optional Metadata element. Every edit locks
 * the tree, changes it, then hands SAVE_DELAY to DelayedSave.Start, while Flush calls Trigger
 * instead. A save copies the tree under the lock, writes the copy to a .tmp file, then moves it
 * over the real file. The constructor loads an existing file; if loading fails, it deletes the
 * file and starts from an empty Configuration root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

using System.Xml;
using System.Xml.Linq;

using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.FrameworkCore.Threading;
using Torritix.Obviria.FrameworkCore.Reflection;

using IO = System.IO;
using ArgumentNullException = System.ArgumentNullException;
using ArgumentException = System.ArgumentException;
using InvalidOperationException = System.InvalidOperationException;
using Console = System.Console;
using XmlException = System.Xml.XmlException;


namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class XmlFileStorage : ConfigStorage
    {
        /// <summary>
        /// Delay passed to DelayedSave.Start after each edit, so the file write is deferred instead
        /// of running inside the edit's lock.
        /// </summary>
        private static readonly TimeSpan SAVE_DELAY = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Types whose Value text needs special parsing on read; the indexer result is switched on
        /// in GetValue as cases 0, 1 and 2, so this order must match those cases.
        /// </summary>
        private static readonly CaseMap<System.Type> _ValueTypeCaseMap = new CaseMap<System.Type>(
            typeof(System.TimeSpan),
            typeof(System.IntPtr),
            typeof(System.UIntPtr));

        private readonly string _FilePathName;
        /// <summary>
        /// Saves write here first and only then replace the real file, so a Save that throws leaves
        /// the real file untouched.
        /// </summary>
        private readonly string _TemporaryPathName;
        /// <summary>
        /// The shared in-memory tree; every read, edit and save snapshot locks on this object.
        /// </summary>
        private readonly XDocument _Document;
        private readonly DelayedSave _DelayedSave;

        public XmlFileStorage(string filePathName)
        {
            if (filePathName == null)
            {
                throw new ArgumentNullException(nameof(filePathName));
            }

            if (filePathName == String.Empty)
            {
                throw new ArgumentException("Path and name must not be empty", nameof(filePathName));
            }

            _FilePathName = filePathName;
            _TemporaryPathName = filePathName + ".tmp";

            // A file that exists but fails to load, such as truncated XML, is deleted, and the
            // storage starts empty; a failed delete is ignored too.
            if (File.Exists(filePathName))
            {
                try
                {
                    _Document = XDocument.Load(filePathName);
                }
                catch
                {
                    try
                    {
                        //Delete the bad file
                        File.Delete(filePathName);
                    }
                    catch
                    {
                    }
                }
            }

            // Still null when the file was absent or could not be loaded; a readonly field may be
            // assigned here because this is the constructor.
            if (_Document == null)
            {
                _Document = new XDocument(
                    new XElement("Configuration")
                );
            }

            // Created last, once the document and paths it reads are set.
            _DelayedSave = new DelayedSave(this);
        }

        /// <summary>
        /// Unlike the edit methods, which call Start with SAVE_DELAY, Flush calls Trigger on the
        /// same DelayedSave.
        /// </summary>
        internal override void Flush()
        {
            _DelayedSave.Trigger();
        }

        /// <summary>
        /// Accepts primitives, enums, string, DateTime and TimeSpan, arrays of those, and Nullable
        /// of those. Example: int[] passes the array check and int? passes the Nullable check.
        /// int?[] fails, because Nullable&lt;int&gt; itself is not primitive. decimal is refused,
        /// since it is not a primitive type.
        /// </summary>
        protected override bool CanStore<T>()
        {
            static bool IsValid(System.Type argType)
            {
                System.Reflection.TypeInfo typeInfo = argType.GetTypeInfo();

                return typeInfo.IsPrimitive || typeInfo.IsEnum || argType == typeof(string) || argType == typeof(System.DateTime) || argType == typeof(System.TimeSpan);
            }

            System.Type argType = typeof(T);
            if (!IsValid(argType))
            {
                if (!(argType.IsArray && argType.HasElementType && IsValid(argType.GetElementType())))
                {
                    if (argType.GetTypeInfo().IsGenericType
                        && argType.GetGenericTypeDefinition() == typeof(Nullable<>)
                        )
                    {
                        System.Type[] types = argType.GetGenericArguments();

                        return types.Length == 1 && IsValid(types[0]);
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the property without creating anything, then reads its single Value or ValueList
        /// child into T.
        /// </summary>
        protected override bool DoTryGetValue<T>(string fullKey, [MaybeNullWhen(false)] out T value)
        {
            Path<BackSlash> path = new Path<BackSlash>(fullKey);

            object GetValue(XElement valueElement, System.Type valueType)
            {
                // A self-closed <Value/> gives null text, which is how DoSetValue stores null;
                // only the default branch below uses this text.
                string textValue = valueElement.IsEmpty ? null : valueElement.Value;
                switch (valueElement.Name.LocalName)
                {
                case "Value":
                    switch (_ValueTypeCaseMap[valueType])
                    {
                    case 0: // case typeof(System.TimeSpan):
                        // Parses the text written by DoSetValue's fixed TimeSpan format.
                        return System.TimeSpan.Parse(valueElement.Value);

                    case 1: // case typeof(System.IntPtr):
                        // Parsing follows the current process pointer size, so in a 4-byte process
                        // a value outside Int32 range makes Int32.Parse throw.
                        switch (System.IntPtr.Size)
                        {
                        case 4:
                            return new System.IntPtr(System.Int32.Parse(valueElement.Value));
                        case 8:
                            return new System.IntPtr(System.Int64.Parse(valueElement.Value));
                        }

                        throw new System.InvalidOperationException($"Unexpected IntPtr.Size of {System.IntPtr.Size}");

                    case 2: // case typeof(System.UIntPtr):
                        switch (System.UIntPtr.Size)
                        {
                        case 4:
                            return new System.UIntPtr(System.UInt32.Parse(valueElement.Value));
                        case 8:
                            return new System.UIntPtr(System.UInt64.Parse(valueElement.Value));
                        }
                        throw new System.InvalidOperationException($"Unexpected UIntPtr.Size of {System.UIntPtr.Size}");

                    default:
                        // Every type not in the case map is converted from the possibly null text
                        // by ConvertEx.ChangeType.
                        return ConvertEx.ChangeType(textValue, valueType);
                    }

                default:
                    throw new StorageIntegrityException($"Unexpected value tag name '{valueElement.Name.LocalName}' for '{path}' property");
                }
            }

            lock (_Document)
            {
                XElement propertyElement = new PropertyElementFinder(path, false).Execute(_Document.Root);
                // Both child kinds are gathered so SingleOrDefault throws if a property holds more
                // than one, rather than picking one at random.
                XElement valueElement = (propertyElement != null) ? propertyElement.Elements("Value").Concat(propertyElement.Elements("ValueList")).SingleOrDefault() : null;

                if (valueElement != null)
                {
                    System.Type valueType = typeof(T);

                    switch (valueElement.Name.LocalName)
                    {
                    case "Value":
                        value = (T)GetValue(valueElement, valueType);
                        break;

                    case "ValueList":
                        // A ValueList is valid only for an array T; reading it as a scalar is
                        // reported as a damaged file.
                        if (!(valueType.IsArray && valueType.HasElementType))
                        {
                            throw new StorageIntegrityException($"Value type at '{path}' property is expected to be an array");
                        }

                        // A self-closed <ValueList/> is how DoSetValue stores a null array, so it
                        // reads back as null rather than as a zero-length array.
                        if (valueElement.IsEmpty)
                        {
                            value = (T)(object)null;
                            break;
                        }

                        List<XElement> valueElementList = valueElement.Elements("Value").ToList();
                        System.Type elementType = valueType.GetElementType();

                        // Builds an array of the runtime element type, for example int[3] for
                        // three Value children, so the cast to T succeeds.
                        System.Array array = System.Array.CreateInstance(elementType, valueElementList.Count);

                        int arrayIndex = 0;
                        foreach (XElement itemElement in valueElementList)
                        {
                            array.SetValue(GetValue(itemElement, elementType), arrayIndex++);
                        }

                        value = (T)(object)array;
                        break;

                    default:
                        throw new StorageIntegrityException("Unexpected value element name \"" + valueElement.Name.LocalName + "\" under Property element");
                    }

                    // A present value element reports true even when the stored value is null.
                    return true;
                }

                // A missing property, or one holding only metadata, is the miss case.
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Creates the Group and Property path if missing. It then replaces any earlier Value or
        /// ValueList with the new one, so a property can switch between scalar and array forms.
        /// </summary>
        protected override void DoSetValue<T>(string fullKey, T value)
        {
            static XElement CreateValue(object argValue)
            {
                switch (argValue)
                {
                case System.TimeSpan timeSpanValue:
                    // The fixed format always writes the sign of a negative value, the days and seven
                    // fraction digits, so the value reads back exactly.
                    return new XElement("Value", timeSpanValue.ToString(timeSpanValue < System.TimeSpan.Zero ? "\\-d\\.hh\\:mm\\:ss\\.fffffff" : "d\\.hh\\:mm\\:ss\\.fffffff"));

                case System.IntPtr intPtrValue:
                    return new XElement("Value", intPtrValue);

                case System.UIntPtr uIntPtrValue:
                    return new XElement("Value", uIntPtrValue);

                // Null becomes an empty <Value/>, which DoTryGetValue reads back as null text.
                case null:
                    return new XElement("Value");

                default:
                    return new XElement("Value", argValue);
                }
            }

            lock (_Document)
            {
                XElement propertyElement = new PropertyElementFinder(new Path<BackSlash>(fullKey), true).Execute(_Document.Root);

                // The array form is chosen by the static type T; each item becomes one Value child
                // of a ValueList.
                if (typeof(T).IsArray)
                {
                    XElement valueListElement = new XElement("ValueList");
                    System.Array array = (System.Array)(object)value;

                    if (array != null)
                    {
                        foreach (object itemValue in array)
                        {
                            valueListElement.Add(CreateValue(itemValue));
                        }

                        // A zero-length array is given empty text so it is written as
                        // <ValueList></ValueList>. A null array stays <ValueList/>. DoTryGetValue
                        // relies on this difference.
                        if (valueListElement.IsEmpty)
                        {
                            valueListElement.SetValue(string.Empty);
                        }
                    }

                    // Both kinds are removed so the property ends with exactly one value child, as
                    // DoTryGetValue's SingleOrDefault requires.
                    propertyElement.Elements(XName.Get("Value")).Concat(propertyElement.Elements(XName.Get("ValueList"))).Remove();

                    propertyElement.Add(valueListElement);
                }
                else
                {
                    propertyElement.Elements("Value").Concat(propertyElement.Elements("ValueList")).Remove();

                    propertyElement.Add(CreateValue(value));
                }
            }

            // Scheduled after the lock is released.
            _DelayedSave.Start(SAVE_DELAY);
        }

        /// <summary>
        /// Removes only the value children; the Property element and its Metadata stay. A save is
        /// scheduled even when nothing was found.
        /// </summary>
        protected override void DoRemoveValue(string fullKey)
        {
            lock (_Document)
            {
                XElement propertyElement = new PropertyElementFinder(new Path<BackSlash>(fullKey), false).Execute(_Document.Root);
                if (propertyElement != null)
                {
                    propertyElement.Elements("Value").Concat(propertyElement.Elements("ValueList")).Remove();
                }
            }

            _DelayedSave.Start(SAVE_DELAY);
        }

        /// <summary>
        /// Rebuilds metadata from the assembly-qualified type name in the Type attribute. When the
        /// element has content, the new instance fills itself through Deserialize.
        /// </summary>
        protected override bool DoTryGetMetadata(string fullKey, out ConfigMetadata metadata)
        {
            Path<BackSlash> path = new Path<BackSlash>(fullKey);

            lock (_Document)
            {
                XElement propertyElement = new PropertyElementFinder(path, false).Execute(_Document.Root);
                XElement metadataElement = propertyElement?.Elements("Metadata").SingleOrDefault();

                if (metadataElement != null)
                {
                    string metadataType = (string)metadataElement.Attribute("Type");
                    if (metadataType != null)
                    {
                        System.Type metadataFrameworkType = TypeEx.GetType(metadataType);

                        metadata = (ConfigMetadata)ActivatorEx.CreateInstance(metadataFrameworkType);
                        // A self-closed Metadata element means Serialize wrote nothing, so
                        // Deserialize is skipped.
                        if (!metadataElement.IsEmpty)
                        {
                            XDeserializer x = new XDeserializer(metadataElement);

                            metadata.Deserialize(x);
                        }

                        return true;
                    }

                    // A Metadata element without Type cannot be rebuilt, so it counts as a damaged
                    // file rather than a miss.
                    throw new StorageIntegrityException($"Unable to find metadata element type for '{path}' property");
                }
            }

            // Reached when the property or its Metadata element is absent.
            metadata = null;
            return false;
        }

        protected override void DoSetMetadata(string fullKey, ConfigMetadata metadata)
        {
            lock (_Document)
            {
                XElement propertyElement = new PropertyElementFinder(new Path<BackSlash>(fullKey), true).Execute(_Document.Root);

                // The runtime type of metadata is recorded, so DoTryGetMetadata can recreate the
                // same subclass; metadata must not be null.
                XElement metadataElement = new XElement("Metadata", new XAttribute("Type", metadata.GetType().GetAssemblyQualifiedNameCached()));

                XSerializer s = new XSerializer(metadataElement);

                metadata.Serialize(s);

                // Old metadata is removed only after Serialize succeeds, so a Serialize that
                // throws leaves the previous metadata in place.
                propertyElement.Elements("Metadata").Remove();

                propertyElement.Add(metadataElement);
            }

            _DelayedSave.Start(SAVE_DELAY);
        }

        /// <summary>
        /// Removes only the Metadata element, keeping any value; a save is scheduled whether or not
        /// the property existed.
        /// </summary>
        protected override void DoRemoveMetadata(string fullKey)
        {
            lock (_Document)
            {
                XElement propertyElement = new PropertyElementFinder(new Path<BackSlash>(fullKey), false).Execute(_Document.Root);
                if (propertyElement != null)
                {
                    propertyElement.Elements("Metadata").Remove();
                }
            }

            _DelayedSave.Start(SAVE_DELAY);
        }

        /// <summary>
        /// Walks the path parts from a root element. Each part except the last matches a Group
        /// child by its Name attribute, and the last matches a Property child. With ensure set,
        /// missing elements are created on the way; without it, the first miss returns null.
        /// Example: parts [Ui, Width] resolve to Group Ui, then Property Width inside it.
        /// </summary>
        private readonly struct PropertyElementFinder
        {
            private readonly string[] _Path;
            private readonly int _LastIndex;
            private readonly bool _Ensure;

            public PropertyElementFinder(string[] path, bool ensure)
            {
                _Path = path;
                _LastIndex = path.Length - 1;
                _Ensure = ensure;
            }

            public XElement Execute(XElement root)
            {
                return Execute(0, root);
            }

            private XElement Execute(int index, XElement element)
            {
                string pathPart = _Path[index];

                if (index < _LastIndex)
                {
                    // FirstOrDefault takes the first match, so any later Group with the same name
                    // is never reached.
                    XElement groupElement = element.Elements("Group").FirstOrDefault(item => (string)item.Attribute("Name") == pathPart);

                    if (groupElement != null)
                    {
                        return Execute(index + 1, groupElement);
                    }
                    else if (_Ensure)
                    {
                        groupElement = new XElement("Group", new XAttribute("Name", pathPart));

                        element.Add(groupElement);

                        return Execute(++index, groupElement);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // A one-part path stops here at once and names a Property directly under the
                    // root.
                    XElement propertyElement = element.Elements("Property").FirstOrDefault(item => (string)item.Attribute("Name") == pathPart);

                    if (propertyElement != null)
                    {
                        return propertyElement;
                    }
                    else if (_Ensure)
                    {
                        propertyElement = new XElement("Property", new XAttribute("Name", pathPart));

                        element.Add(propertyElement);

                        return propertyElement;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Performs the actual file write when the DelayedTask base fires.
        /// </summary>
        private sealed class DelayedSave : DelayedTask
        {
            private readonly XmlFileStorage _Owner;

            public DelayedSave(XmlFileStorage owner)
            {
                _Owner = owner;
            }

            protected override void OnFire(object objState)
            {
                XDocument document;
                // The XDocument copy constructor makes a deep copy under the lock, so the slow
                // file write below does not block readers or editors.
                lock (_Owner._Document)
                {
                    document = new XDocument(_Owner._Document);
                }

                // FileMode.Create truncates any .tmp left by an earlier interrupted save.
                using (FileStream stream = IO::File.Open(_Owner._TemporaryPathName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    document.Save(stream);
                }

                // File.Move with two arguments refuses an existing target, so the old file is
                // deleted first. File.Delete does not throw when the file is missing, as on the
                // first save.
                File.Delete(_Owner._FilePathName);
                File.Move(_Owner._TemporaryPathName, _Owner._FilePathName);
            }
        }
    }
}

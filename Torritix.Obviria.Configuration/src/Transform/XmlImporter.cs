/*
 * Reads a configuration XML stream and turns it into import items, one Read call at a time. Each
 * non-empty Group produces a scope-beginning item and a scope-ending item, and each Property
 * produces a PropertyItem when it closes. A stack of open elements is kept across calls. It checks
 * the nesting (Configuration, then Groups, then Properties, an optional ValueList, then typed
 * value tags), and for value tags it collects the parsed text. Self-closed elements push nothing
 * because XmlReader reports no end tag for them, so the stack stays balanced. Read returns null
 * once the reader runs out of nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class XmlImporter : ConfigStreamImporter
    {
        #region Private Nested Classes

        /// <summary>
        /// Records the name of an open element, so that children can check their parent and the end
        /// tag can be matched against it.
        /// </summary>
        private class Element
        {
            #region Properties

            public string Name { get; }

            #endregion

            #region Constructors

            public Element(string name)
            {
                Name = name;
            }

            #endregion
        }

        /// <summary>
        /// An open element that carries a value. Its Value starts at the type's empty value and is
        /// replaced or appended as text nodes arrive; for a ValueList it holds an empty object
        /// array.
        /// </summary>
        private sealed class ValueElement : Element /* Does not need to be thread-safe */
        {
            #region Properties

            public object Value { get; set; }

            #endregion

            #region Constructors

            public ValueElement(string name, object value)
                : base(name)
            {
                Value = value;
            }

            #endregion
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Created over the input stream in the constructor and released in Dispose.
        /// </summary>
        private readonly XmlReader _Reader;
        /// <summary>
        /// Kept between Read calls, so the next call resumes inside whatever Groups were still open
        /// when the previous call returned a scope item.
        /// </summary>
        private readonly Stack<Element> _ElementStack = new Stack<Element>();

        #endregion

        #region Constructors

        public XmlImporter(Stream inStream, bool leaveOpen = false)
            : base(inStream, leaveOpen)
        {
            // CloseInput is the inverse of leaveOpen, so disposing the reader closes the stream
            // only when the caller did not ask to keep it open.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                CloseInput = !leaveOpen
            };

            _Reader = XmlReader.Create(inStream, settings);
        }

        #endregion

        #region Overrides

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // The reader is released only on explicit disposal; the base call runs in both
                // cases.
                _Reader.Dispose();
            }

            base.Dispose(disposing);
        }

        public override ImportItem Read()
        {
            // Local to this call. A Property's start tag, value tags and end tag are all handled
            // before Read can return, because the only earlier returns happen at Group tags, and a
            // Group cannot sit inside a Property.
            PropertyItem propertyItem = null;

            while (_Reader.Read())
            {
                // This is the qualified name including any prefix, so a prefixed tag such as
                // x:Group falls to the default branch and is rejected.
                string localName = _Reader.Name;
                switch (_Reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (localName)
                        {
                            case "Configuration":
                                // A self-closed root produces no end tag, so nothing is pushed and
                                // the loop simply runs out, returning null.
                                if (!_Reader.IsEmptyElement)
                                {
                                    _ElementStack.Push(new Element(localName));
                                }
                                break;
                            case "Group":
                            {
                                // Pop assertion-s avoided here because every empty method/property adds a significant overhead to the runtime, so the following method tend to be called very frequently

                                Element parentElement = _ElementStack.Peek();

                                switch (parentElement.Name)
                                {
                                    case "Configuration":
                                    case "Group":
                                        // A self-closed Group yields no scope items at all; since
                                        // no end tag follows, pushing it would unbalance the
                                        // stack.
                                        if (!_Reader.IsEmptyElement)
                                        {
                                            _ElementStack.Push(new Element(localName));
                                            // Returning here leaves the Group on the stack, and
                                            // the next call reads its children.
                                            return new ScopeItem(_Reader.GetAttribute("Name"), ScopeOccurence.Beginning);
                                        }
                                        break;
                                    default:
                                        throw new InvalidFormatException("Parent element of Group expected to be either Configuration or Group instead of " + parentElement.Name);
                                }
                            }
                            break;
                            case "Property":
                            {
                                // Pop assertion-s avoided here because every empty method/property adds a significant overhead to the runtime, so the following method tend to be called very frequently

                                Element parentElement = _ElementStack.Peek();

                                if (parentElement.Name == "Group")
                                {
                                    // A self-closed Property is skipped without creating an item.
                                    // Otherwise the Name attribute starts the item, which the
                                    // value tags fill in and the end tag returns.
                                    if (!_Reader.IsEmptyElement)
                                    {
                                        _ElementStack.Push(new Element(localName));
                                        propertyItem = new PropertyItem(_Reader.GetAttribute("Name"));
                                    }
                                }
                                else
                                {
                                    throw new InvalidFormatException("Parent element of Property expected to be Group instead of " + parentElement.Name);
                                }
                            }
                            break;
                            case "ValueList":
                            {
                                Element parentElement = _ElementStack.Peek();

                                if (parentElement.Name == "Property")
                                {
                                    // A self-closed ValueList sets the property value to null. An
                                    // open ValueList instead contributes its empty array, but only
                                    // if the item is still not valid when the list closes.
                                    if (_Reader.IsEmptyElement)
                                    {
                                        if (propertyItem != null)
                                        {
                                            propertyItem.SetValue(null);
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                                        }
                                    }
                                    else
                                    {
                                        // The empty array serves only as a fallback value; list
                                        // entries reach the item through AddValue as each child
                                        // value tag closes.
                                        _ElementStack.Push(new ValueElement(localName, new object[0]));
                                    }
                                }
                                else
                                {
                                    throw new InvalidFormatException("Parent element of " + localName + " tag expected to be Property instead of " + parentElement.Name);
                                }
                            }
                            break;
                            case "TimeSpanValue":
                                // The typed tags fix which default value is used and how their
                                // text is parsed later; a plain Value tag is handled as a string.
                                HandleValueElement<TimeSpan>(localName, propertyItem);
                                break;
                            case "IntPtrValue":
                                HandleValueElement<IntPtr>(localName, propertyItem);
                                break;
                            case "UIntPtrValue":
                                HandleValueElement<UIntPtr>(localName, propertyItem);
                                break;
                            case "Value":
                                HandleValueElement(localName, propertyItem);
                                break;

                            default:
                                // Any other tag, including prefixed forms of the known names,
                                // stops the import with a format error.
                                throw new InvalidFormatException("Unexpected element name '" + localName + '\'');
                        }
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    {
                        // Text may appear only directly inside an open value tag; text under
                        // Group, Property or ValueList reaches the else branch and throws.
                        Element currentElement = _ElementStack.Peek();

                        if (currentElement is ValueElement valueElement)
                        {
                            switch (currentElement.Name)
                            {
                                case "TimeSpanValue":
                                    // TimeSpan.Parse follows the current culture; for example,
                                    // "01:30:00" becomes 1 hour 30 minutes. A second text node in
                                    // the same tag replaces this value rather than adding to it.
                                    valueElement.Value = TimeSpan.Parse(_Reader.Value);
                                    break;
                                case "IntPtrValue":
                                    // The parse width follows the process bitness: a 32-bit
                                    // process rejects 3000000000 with an OverflowException because
                                    // it exceeds Int32, while a 64-bit process accepts it.
                                    switch (IntPtr.Size)
                                    {
                                        case 4:
                                            valueElement.Value = new IntPtr(Int32.Parse(_Reader.Value));
                                            break;
                                        case 8:
                                            valueElement.Value = new IntPtr(Int64.Parse(_Reader.Value));
                                            break;

                                        default:
                                            throw new InvalidOperationException($"Unexpected IntPtr.Size of {IntPtr.Size}");
                                    }
                                    break;
                                case "UIntPtrValue":
                                    // The unsigned case works the same way: 4294967296 overflows
                                    // UInt32 in a 32-bit process but fits UInt64 in a 64-bit one.
                                    switch (UIntPtr.Size)
                                    {
                                        case 4:
                                            valueElement.Value = new UIntPtr(UInt32.Parse(_Reader.Value));
                                            break;
                                        case 8:
                                            valueElement.Value = new UIntPtr(UInt64.Parse(_Reader.Value));
                                            break;

                                        default:
                                            throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                                    }
                                    break;
                                // The element was pushed holding String.Empty, so the cast never
                                // yields null; for example, text "a" followed by CDATA "<b>" gives
                                // "a<b>".
                                case "Value":
                                    // Text and CDATA sections are joined in document order.
                                    valueElement.Value = (string)valueElement.Value + _Reader.Value;
                                    break;

                                default:
                                    throw new InvalidFormatException("Element " + currentElement.Name + " is not expected to have value " + _Reader.Value);
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("Current element is of type '" + currentElement.GetType().Name + "' instead of expected ValueElement");
                        }
                    }
                    break;
                    case XmlNodeType.EndElement:
                    {
                        // Every pushed element is popped by its own end tag. Self-closed elements
                        // were never pushed and send no end tag, so pushes and pops stay paired.
                        Element endElement = _ElementStack.Pop();
                        if (endElement.Name == localName)
                        {
                            switch (localName)
                            {
                                case "Configuration":
                                    // Closing the root returns nothing; the loop continues, and
                                    // Read returns null once the reader has no more nodes.
                                    break;
                                case "Group":
                                    // Pairs with the beginning item that was returned when this
                                    // Group opened.
                                    return new ScopeItem(endElement.Name, ScopeOccurence.Ending);
                                case "Property":
                                    if (propertyItem != null)
                                    {
                                        // An item that reports itself as not valid at its end tag
                                        // is rejected as a format error instead of being returned.
                                        if (propertyItem.IsValid)
                                        {
                                            return propertyItem;
                                        }
                                        throw new InvalidFormatException(propertyItem.GetType().Name + " was not fully populated from the provided input");
                                    }
                                    throw new InvalidOperationException("Result object was not created");
                                case "ValueList":
                                    if (endElement is ValueElement valueList)
                                    {
                                        if (propertyItem != null)
                                        {
                                            // Entries already added through AddValue are kept. The
                                            // empty array becomes the value only when the item is
                                            // still not valid after the list closes, so an empty
                                            // ValueList that left the item not valid imports as an
                                            // empty array.
                                            if (!propertyItem.IsValid)
                                            {
                                                propertyItem.SetValue(valueList.Value);
                                            }
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException("Result object was not created");
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Current element is of type '" + endElement.GetType().Name + "' instead of expected ValueElement");
                                    }
                                    break;
                                case "Value":
                                case "TimeSpanValue":
                                case "IntPtrValue":
                                case "UIntPtrValue":
                                    if (endElement is ValueElement valueItem)
                                    {
                                        if (propertyItem != null)
                                        {
                                            // The value tag has already been popped, so Peek now
                                            // sees its parent, which decides between setting the
                                            // single value and appending a list entry.
                                            Element parentElement = _ElementStack.Peek();
                                            switch (parentElement.Name)
                                            {
                                                case "Property":
                                                    propertyItem.SetValue(valueItem.Value);
                                                    break;
                                                case "ValueList":
                                                    propertyItem.AddValue(valueItem.Value);
                                                    break;
                                                default:
                                                    throw new InvalidFormatException("Parent element of " + localName + " tag expected to be Property or ValueList instead of " + parentElement.Name);
                                            }
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException("Result object was not created");
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Current element is of type '" + endElement.GetType().Name + "' instead of expected ValueElement");
                                    }
                                    break;

                                default:
                                    throw new InvalidFormatException("Unexpected element name '" + localName + '\'');
                            }
                        }
                        else
                        {
                            throw new InvalidFormatException("Start tag '" + localName + "' does not match end tag " + endElement.Name);
                        }
                        break;
                    }
                    // Comments, declarations, whitespace and other structural nodes are skipped;
                    // only elements, text, CDATA and end tags affect the result.
                    case XmlNodeType.None:
                    case XmlNodeType.Attribute:
                    case XmlNodeType.EntityReference:
                    case XmlNodeType.Entity:
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Comment:
                    case XmlNodeType.Document:
                    case XmlNodeType.DocumentType:
                    case XmlNodeType.DocumentFragment:
                    case XmlNodeType.Notation:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.EndEntity:
                    case XmlNodeType.XmlDeclaration:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(_Reader.NodeType));
                }
            }

            // Reached only when the reader has no more nodes; null signals the end of input.
            return null;
        }

        private void HandleValueElement<T>(string tagName, PropertyItem propertyItem)
        {
            Element parentElement = _ElementStack.Peek();
            switch (parentElement.Name)
            {
                case "Property":
                    // A self-closed typed tag stands for the type's default: <Value/> gives null,
                    // <TimeSpanValue/> gives TimeSpan.Zero, and <IntPtrValue/> gives IntPtr.Zero.
                    if (_Reader.IsEmptyElement)
                    {
                        if (propertyItem != null)
                        {
                            propertyItem.SetValue(default(T));
                        }
                        else
                        {
                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                        }
                    }
                    else
                    {
                        // Strings start as String.Empty, so <Value></Value>, which has no text
                        // node, yields an empty string rather than the null of <Value/>. This also
                        // means text concatenation always starts from a non-null value.
                        _ElementStack.Push(new ValueElement(tagName, typeof(T) == typeof(string) ? String.Empty : default(T)));
                    }
                    break;
                case "ValueList":
                    if (_Reader.IsEmptyElement)
                    {
                        if (propertyItem != null)
                        {
                            // Inside a list, a self-closed tag appends a default entry; for
                            // example, <Value/> appends null.
                            propertyItem.AddValue(default(T));
                        }
                        else
                        {
                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                        }
                    }
                    else
                    {
                        _ElementStack.Push(new ValueElement(tagName, typeof(T) == typeof(string) ? String.Empty : default(T)));
                    }
                    break;

                default:
                    // Value tags placed directly under Group or Configuration are rejected here.
                    throw new InvalidFormatException("Parent element of " + tagName + " tag expected to be Property or ValueList instead of " + parentElement.Name);
            }
        }

        private void HandleValueElement(string tagName, PropertyItem propertyItem)
        {
            // Plain Value tags are treated as strings, and their text is kept as read, with no
            // parsing.
            HandleValueElement<string>(tagName, propertyItem);
        }

        #endregion
    }
}

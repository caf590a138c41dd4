/*
 * Writes configuration as indented XML without a declaration: a Configuration root, a Group
 * element with a Name attribute for each scope, and a Property element for each non-default value,
 * holding value children. Calls must nest like the elements they open, since ExitScope and Finish
 * just close the innermost open element and ignore names. The XmlWriter wraps the base stream and
 * closes it itself when leaveOpen is false.
 */
using System;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class XmlExporter : ConfigStreamExporter
    {
        public XmlExporter(Stream outStream, bool leaveOpen = false)
            : base(outStream, leaveOpen)
        {
            var settings = new XmlWriterSettings {
                OmitXmlDeclaration = true,
                Indent = true,
                CloseOutput = !leaveOpen
            };
            _Writer = XmlWriter.Create(outStream, settings);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The writer is disposed before the base, which flushes its buffered output into
                // the stream before the base may dispose that stream.
                _Writer.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void Start()
        {
            _Writer.WriteStartElement("Configuration");
        }
        public override void EnterScope(string scopeName)
        {
            _Writer.WriteStartElement("Group");
            _Writer.WriteAttributeString("Name", scopeName);
        }

        public override void Add(string propertyName, Type valueType, object? propertyValue, bool isDefault, ConfigMetadata? configMetadata)
        {
            // Values still at their default are left out entirely, so only customised values
            // appear in the output.
            if (isDefault)
            {
                return;
            }

            _Writer.WriteStartElement("Property");
            _Writer.WriteAttributeString("Name", propertyName);

            if (valueType.IsArray)
            {
                _Writer.WriteStartElement("ValueList");
                // A null array yields a ValueList with no content, while an empty array writes an
                // empty string into it; otherwise each element gets its own value child.
                var array = (Array?) propertyValue;
                if (array is not null)
                {
#pragma warning disable CA1508
                    if (array.Length > 0)
#pragma warning restore CA1508
                    {
                        foreach (object obj in array)
                        {
                            WriteValue(obj);
                        }
                    }
                    else
                    {
                        _Writer.WriteValue(string.Empty);
                    }
                }
                _Writer.WriteEndElement();
            }
            else
            {
                WriteValue(propertyValue);
            }
            _Writer.WriteEndElement();
        }
        public override void ExitScope(string scopeName)
        {
            _Writer.WriteEndElement();
        }

        public override void Finish()
        {
            // Closes the Configuration root opened by Start, then flushes so the text reaches the
            // stream.
            _Writer.WriteEndElement();
            _Writer.Flush();
        }

        private void WriteValue(object? value)
        {
            switch (value)
            {
                // TimeSpan uses its own element and a fixed day-first layout: one day, two hours,
                // three minutes and 4.5 seconds becomes 1.02:03:04.5000000.
                case TimeSpan timeSpan:
                    _Writer.WriteStartElement("TimeSpanValue");
                    _Writer.WriteValue(timeSpan.ToString(@"d\.hh\:mm\:ss\.fffffff"));
                    _Writer.WriteEndElement();
                    break;

                case char chVal:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteValue(chVal.ToString());
                    _Writer.WriteEndElement();
                    break;

                // Pointer-sized values are written at the process's pointer width, as Int32 or
                // Int64.
                case IntPtr ptrVal:
                    _Writer.WriteStartElement("IntPtrValue");
                    switch (IntPtr.Size)
                    {
                        case 4:
                            _Writer.WriteValue(ptrVal.ToInt32());
                            break;
                        case 8:
                            _Writer.WriteValue(ptrVal.ToInt64());
                            break;

                        default:
                            throw new InvalidOperationException($"Unexpected IntPtr.Size of {IntPtr.Size}");
                    }
                    _Writer.WriteEndElement();
                    break;

                case UIntPtr ptrVal:
                    _Writer.WriteStartElement("UIntPtrValue");
                    switch (UIntPtr.Size)
                    {
                        case 4:
                            // XmlWriter.WriteValue has a long overload but none for unsigned
                            // types, so a 32-bit value is widened to long, and a 64-bit one, which
                            // can exceed long.MaxValue, is written as decimal text.
                            _Writer.WriteValue((long)ptrVal.ToUInt32());
                            break;
                        case 8:
                            _Writer.WriteValue(ptrVal.ToUInt64().ToString());
                            break;

                        default:
                            throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                    }
                    _Writer.WriteEndElement();
                    break;

                // Enums are written by name through ToString, not by number.
                case Enum enumVal:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteValue(enumVal.ToString());
                    _Writer.WriteEndElement();
                    break;

                // Null becomes an empty Value element.
                case null:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteEndElement();
                    break;

                default:
                    _Writer.WriteStartElement("Value");
                    _Writer.WriteValue(value);
                    _Writer.WriteEndElement();
                    break;
            }
        }

        #region Data members
        private readonly XmlWriter _Writer;
        #endregion Data members
    }
}

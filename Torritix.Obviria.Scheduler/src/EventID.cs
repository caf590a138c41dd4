/*
 * Wraps an IEventID so identifiers of different shapes can be compared, hashed, printed and
 * XML-serialized through one value type. Every operation goes through the wrapped value's
 * BigInteger form from Translate(), so two wrappers are equal when those integers are equal,
 * whatever the underlying types. Plain integers convert implicitly into a UInt32EventID. XML
 * output names the concrete type only when it is not that default, which lets ReadXml rebuild the
 * right implementation.
 */
using Torritix.Obviria.Interop;
using System;
using System.Numerics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.Obviria.Scheduler
{
    public struct EventID: IXmlSerializable
    {
        /// <summary>
        /// Set by the constructor or by ReadXml; default(EventID) holds no wrapped value.
        /// </summary>
        private IEventID _EventID;

        public EventID(IEventID eventID)
        {
            if (eventID == null)
            {
                throw new ArgumentNullException(nameof(eventID));
            }
            _EventID = eventID;
        }

        public override int GetHashCode() => _EventID.Translate().GetHashCode();

        public override bool Equals(object obj)
        {
            if (obj is EventID)
            {
                var eventID = (EventID)obj;
                // Only the numeric forms are compared, so two different IEventID types that
                // translate to the same integer are equal.
                return _EventID.Translate().Equals(eventID._EventID.Translate());
            }
            return false;
        }

        public override string ToString() => _EventID.Translate().ToString();

        /// <summary>
        /// object.Equals boxes both operands and dispatches to the Equals override above.
        /// </summary>
        public static bool operator ==(EventID left, EventID right) => object.Equals(left, right);

        public static bool operator !=(EventID left, EventID right) => !object.Equals(left, right);

        public static implicit operator EventID(int value)
        {
            // Convert.ToUInt32 throws OverflowException for a negative int such as -1; (EventID)0
            // yields a UInt32EventID holding zero.
            return new EventID(new UInt32EventID(Convert.ToUInt32(value)));
        }

        public static implicit operator EventID(uint value)
        {
            return new EventID(new UInt32EventID(value));
        }

        /// <summary>
        /// The explicit BigInteger-to-int conversion throws OverflowException when the value is
        /// outside int range, e.g. a uint above int.MaxValue.
        /// </summary>
        public static explicit operator int(EventID value) => (int)value._EventID.Translate();

        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            string typeName = reader.GetAttribute("Type");
            if (!string.IsNullOrEmpty(typeName))
            {
                Type type = Type.GetType(typeName);
                // The named type must be concrete and implement IEventID; Activator.CreateInstance
                // then needs a parameterless constructor, which every struct has.
                if (type == null || type.IsAbstract || !typeof(IEventID).IsAssignableFrom(type))
                {
                    throw new XmlException($"Type \"{typeName}\" is not a valid event identifier type");
                }
                _EventID = (IEventID)Activator.CreateInstance(type);
            }
            else
            {
                // With no Type attribute the value is read as a UInt32EventID, matching WriteXml,
                // which omits the attribute for that type.
                _EventID = default(UInt32EventID);
            }
            string content = reader.ReadElementContentAsString();
            // The content is the decimal BigInteger written by WriteXml. Translate loads it into
            // the instance held in _EventID, which for a struct is the boxed copy itself, so the
            // change is kept.
            _EventID.Translate(BigInteger.Parse(content));
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            BigInteger bigInteger = _EventID.Translate();
            // The attribute is written before the element content because XmlWriter does not allow
            // attributes after content.
            if (!(_EventID is UInt32EventID))
            {
                writer.WriteAttributeString("Type", _EventID.GetType().FullName);
            }
            writer.WriteValue(bigInteger.ToString());
        }
    }
}

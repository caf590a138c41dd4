using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.ServiceModel.Schema
{
    // Types of the SOAP 1.2 envelope schema that Fault refers to.

    [XmlType(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class faultcode
    {
        public XmlQualifiedName Value { get; set; }

        public subcode Subcode { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class subcode
    {
        public XmlQualifiedName Value { get; set; }

        public subcode Subcode { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class reasontext
    {
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string lang { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class detail
    {
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }

        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }
}

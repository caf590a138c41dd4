using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Torritix.Obviria.ServiceModel.Schema
{
    [SerializableAttribute()]
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class SupportedEnvType
    {
        private System.Xml.XmlQualifiedName qnameField;

        [XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName qname
        {
            get
            {
                return this.qnameField;
            }
            set
            {
                this.qnameField = value;
            }
        }
    }
}

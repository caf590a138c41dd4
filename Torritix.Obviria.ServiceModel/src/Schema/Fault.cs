using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Diagnostics;
using Torritix.Obviria.FrameworkCore.Reflection;
using Torritix.Obviria.FrameworkCore.Serialization;

using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;

namespace Torritix.Obviria.ServiceModel.Schema
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.w3.org/2003/05/soap-envelope", IsNullable = false)]
    public class Fault
    {
        private faultcode codeField;

        private reasontext[] reasonField;

        private string nodeField;

        private string roleField;

        private detail detailField;

        public FaultException ToFaultException(String detailTypeFullName)
        {
            Type objFaultDetailType = TypeEx.GetType(detailTypeFullName, true);

            using (var sr = new StringReader(Detail.Any.Single().OuterXml))
            using (var xrDetail = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit })
            {
                var serializer = new DataContractSerializer(objFaultDetailType);

                var faultDetail = serializer.ReadObject(xrDetail);

                Type objControllerExceptionType =
                    typeof(FaultException<>).MakeGenericType(objFaultDetailType);

                var faultReason = 
                    new FaultReason(Reason.Select(item =>
                        new FaultReasonText(item.Value, item.lang))
                        );

                var faultCode = 
                    new FaultCode(Code.Value.Name, Code.Value.Namespace, CreateSubCode(Code.Subcode));

                return (FaultException)ActivatorEx.CreateInstance(objControllerExceptionType, faultDetail, faultReason, faultCode);
            }
        }

        private FaultCode CreateSubCode(subcode subCode)
        {
            if (null == subCode)
                return null;

            return new FaultCode(subCode.Value.Name, subCode.Value.Namespace, CreateSubCode(subCode.Subcode));
        }

        public faultcode Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Text", IsNullable = false)]
        public reasontext[] Reason
        {
            get
            {
                return this.reasonField;
            }
            set
            {
                this.reasonField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
        public string Node
        {
            get
            {
                return this.nodeField;
            }
            set
            {
                this.nodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
        public string Role
        {
            get
            {
                return this.roleField;
            }
            set
            {
                this.roleField = value;
            }
        }

        public detail Detail
        {
            get
            {
                return this.detailField;
            }
            set
            {
                this.detailField = value;
            }
        }
    }
}

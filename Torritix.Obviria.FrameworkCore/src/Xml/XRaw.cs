/*
 * Text node whose value is written verbatim through WriteRaw, so any markup in it is not escaped.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.Obviria.FrameworkCore.Xml
{
	public class XRaw : XText
	{
		public XRaw(String value)
			: base(value)
		{
		}

		public XRaw(XText other)
			: base(other)
		{
		}

		public override void WriteTo(XmlWriter writer)
		{
			writer.WriteRaw(this.Value);
		}
	}
}

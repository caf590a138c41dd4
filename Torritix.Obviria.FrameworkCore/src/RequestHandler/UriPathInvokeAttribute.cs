/*
 * Marks a method for UriPathHandler dispatch and stores its path template, such as
 * "/Method/Arg1/Arg2", unchanged.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class UriPathInvokeAttribute : Attribute
	{
		public String PathTemplate
		{
			get;
		}

		public UriPathInvokeAttribute(String strPathTemplate)
		{
			this.PathTemplate = strPathTemplate;
		}
	}
}

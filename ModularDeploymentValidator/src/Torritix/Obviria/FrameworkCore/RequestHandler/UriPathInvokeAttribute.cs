/*
 * Marks a method for UriPathHandler and carries its path template, whose second segment becomes
 * the lookup key.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UriPathInvokeAttribute : Attribute
    {
        public string PathTemplate { get; }

        public UriPathInvokeAttribute(string strPathTemplate)
        {
            PathTemplate = strPathTemplate;
        }
    }
}

/*
 * Exception carrying the FailCode of a failed service result; no message is set, so callers read
 * FailureCode instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class ServiceResultException : Exception
    {
        public ServiceResultException(FailCode failCode)
        {
            FailureCode = failCode;
        }
        public FailCode FailureCode { get; }

    }
}

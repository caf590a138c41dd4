using System;

namespace Torritix.Enterprise.Client.Framework.Client
{
    // Why a client of the agent's contracts could not be had: the service is not installed, disabled, not activated,
    // or its sub-agent is not activated.

    public class ServiceNotInstalledException : Exception
    {
        public ServiceNotInstalledException(string message = null, Exception innerException = null) : base(message, innerException) { }
    }

    public class ServiceDisabledException : Exception
    {
        public ServiceDisabledException(string message = null, Exception innerException = null) : base(message, innerException) { }
    }

    public class ServiceNotActivatedException : Exception
    {
        public ServiceNotActivatedException(string message = null, Exception innerException = null) : base(message, innerException) { }
    }

    public class SubAgentNotActivatedException : Exception
    {
        public SubAgentNotActivatedException(string message = null, Exception innerException = null) : base(message, innerException) { }
    }
}

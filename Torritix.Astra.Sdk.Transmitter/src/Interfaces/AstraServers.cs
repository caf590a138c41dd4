/*
 * Base URLs of the Astra agent API, one per deployment environment: test, pre-production,
 * production and development. Each ends with a trailing slash.
 */
using System.Runtime.CompilerServices;

namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    public static class AstraServers
    {
        public const string Test = "https://agent.api.astra-test.example/";
        public const string PreProd = "https://agent.api.astra-stage.example/";
        public const string Production = "https://agent.api.astra.example/";
        public const string Dev = "https://agent.api.astra-dev.example/";
    }
}

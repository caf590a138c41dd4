using System;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Link
{
    /// <summary>
    /// Names a command router: the agent serves it, clients reach it over the pipe named after it.
    /// </summary>
    public class CommandRouterId
    {
        protected CommandRouterId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        /// <summary>
        /// The local pipe the router listens on.
        /// </summary>
        public string PipeName => "ECF.CommandRouter." + Id.ToString("N");

        public override string ToString() => Id.ToString("B");
    }

    public abstract class CommandRouterId<T> : CommandRouterId where T : CommandRouterId<T>
    {
        protected CommandRouterId(Guid id) : base(id)
        {
        }
    }

    /// <summary>
    /// The service that hosts the command router.
    /// </summary>
    public static class ServiceTriggerConfig
    {
        public static readonly string ServiceName = Assembly.GetEntryAssembly()?.GetName().Name;
    }
}

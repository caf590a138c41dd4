using System;
using System.Threading;

namespace Torritix.Client.Framework.Common.Interfaces
{
    /// <summary>
    /// Who calls a published interface: the calling client and agent, and its Windows session (null: not known).
    /// </summary>
    public interface ICallerContext
    {
        string ClientName { get; }

        Guid AgentId { get; }

        int? SessionId { get; }
    }

    public class CallerContext : ICallerContext
    {
        public string ClientName { get; set; }

        public Guid AgentId { get; set; }

        public int? SessionId { get; set; }
    }

    /// <summary>
    /// A value that flows with the asynchronous call it was set in.
    /// </summary>
    public interface IAsyncDataAccessor<T>
    {
        T Get();

        void Set(T value);
    }

    public class AsyncDataAccessor<T> : IAsyncDataAccessor<T>
    {
        private readonly AsyncLocal<T> _value = new AsyncLocal<T>();

        public static AsyncDataAccessor<T> Instance { get; } = new AsyncDataAccessor<T>();

        public T Get() => _value.Value;

        public void Set(T value) => _value.Value = value;
    }
}

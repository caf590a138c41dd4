using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Link;

namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// Whether the router activates the plugin a call goes to.
    /// </summary>
    public enum AutoActivate
    {
        Plugin,
        None,
    }

    /// <summary>
    /// A client's link to an agent's command router: Create gives a contract whose calls travel over the pipe.
    /// </summary>
    public sealed class CommandRouterClient : ICommandRouter
    {
        private const string ClientProxyType = "Torritix.Enterprise.Client.Framework.Contract.ClientProxy.ContractProxyManager, Torritix.Enterprise.Client.Framework.Contract.ClientProxy";

        private readonly CommandRouterId _Id;
        private readonly AutoActivate _AutoActivate;

        public CommandRouterClient(CommandRouterId commandRouterId, AutoActivate autoActivate = AutoActivate.Plugin)
        {
            _Id = commandRouterId;
            _AutoActivate = autoActivate;
        }

        /// <summary>
        /// How long a call waits for the router to accept it.
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(5);

        public T Create<T>(ClientInfo clientInfo) where T : IContract => (T)Create(clientInfo, typeof(T));

        public IContract Create(ClientInfo clientInfo, Type contractType)
        {
            MethodInfo createProxy = Type.GetType(ClientProxyType, true).GetMethod("CreateProxy", new[] { typeof(Type), typeof(ClientInfo), typeof(ICommandRouter) });
            try
            {
                return (IContract)createProxy.Invoke(null, new object[] { contractType, clientInfo, this });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Sends the call and waits for its result; a failure in the agent comes back as CommandRouterException,
        /// an agent that is not there as TimeoutException.
        /// </summary>
        public object Execute(ClientInfo clientInfo, string contractName, string methodName, object[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", _Id.PipeName, PipeDirection.InOut))
            {
                pipe.Connect((int)ConnectTimeout.TotalMilliseconds);
                CommandRouterLink.Write(pipe, new CommandRequest
                {
                    ClientInfo = clientInfo,
                    ContractName = contractName,
                    MethodName = methodName,
                    Args = args,
                    AutoActivate = _AutoActivate,
                });
                CommandReply reply = CommandRouterLink.Read<CommandReply>(pipe);
                if (reply.ErrorType != null)
                {
                    throw new CommandRouterException(reply.ErrorType, reply.Error);
                }

                if (reply.TaskType != null)
                {
                    Type taskType = Type.GetType(reply.TaskType, true);
                    return taskType.IsGenericType ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(taskType.GetGenericArguments()).Invoke(null, new[] { reply.Result }) : Task.CompletedTask;
                }

                return reply.Result;
            }
        }
    }
}

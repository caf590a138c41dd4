using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Link
{
    /// <summary>
    /// A contract call as it travels between a client and the agent's command router.
    /// </summary>
    internal sealed class CommandRequest
    {
        public ClientInfo ClientInfo { get; set; }

        public string ContractName { get; set; }

        public string MethodName { get; set; }

        public object[] Args { get; set; }

        public AutoActivate AutoActivate { get; set; }
    }

    internal sealed class CommandReply
    {
        public object Result { get; set; }

        public string ErrorType { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// The Task type the contract method declares; Result then holds what the task gave.
        /// </summary>
        public string TaskType { get; set; }
    }

    /// <summary>
    /// JSON has one kind of number: ints, enums and the like travel with their type so they come back as themselves.
    /// </summary>
    internal sealed class TypedValueConverter : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type type) => type.IsEnum || (type.IsPrimitive && type != typeof(long) && type != typeof(double) && type != typeof(bool))
            || type == typeof(decimal) || type == typeof(Guid) || type == typeof(TimeSpan);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("$type");
            writer.WriteValue($"{value.GetType().FullName}, {value.GetType().Assembly.GetName().Name}");
            writer.WritePropertyName("$value");
            writer.WriteValue(value is Enum ? Convert.ToInt64(value) : value);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();
    }

    /// <summary>
    /// Frames a message as its length and its JSON (with type names, so the contract types travel as themselves).
    /// </summary>
    internal static class CommandRouterLink
    {
        private static readonly JsonSerializerSettings _Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            Converters = { new TypedValueConverter() },
        };

        public static void Write(Stream stream, object message)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, _Settings));
            stream.Write(BitConverter.GetBytes(body.Length), 0, sizeof(int));
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public static T Read<T>(Stream stream)
        {
            byte[] length = ReadExactly(stream, sizeof(int));
            byte[] body = ReadExactly(stream, BitConverter.ToInt32(length, 0));
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(body), _Settings);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }

    /// <summary>
    /// Serves a command router to other processes over the local pipe named after its id.
    /// </summary>
    public sealed class CommandRouterServer : IDisposable
    {
        private readonly CommandRouterId _Id;
        private readonly ServiceCommandRouter _Router;
        private readonly CancellationTokenSource _Stop = new CancellationTokenSource();
        private Task _Listening;

        public CommandRouterServer(CommandRouterId id, ServiceCommandRouter router)
        {
            _Id = id;
            _Router = router;
        }

        public void Start()
        {
            _Listening = Task.Run(ListenAsync);
        }

        private async Task ListenAsync()
        {
            while (!_Stop.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(_Id.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(_Stop.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    break;
                }

                _ = Task.Run(() => Serve(pipe));
            }
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    var request = CommandRouterLink.Read<CommandRequest>(pipe);
                    var reply = new CommandReply();
                    try
                    {
                        reply.Result = _Router.Execute(request.ClientInfo, request.ContractName, request.MethodName, request.Args ?? Array.Empty<object>(), request.AutoActivate, out Type returnType);
                        if (reply.Result is Task task)
                        {
                            task.GetAwaiter().GetResult();
                            reply.TaskType = $"{returnType.FullName}, {returnType.Assembly.GetName().Name}";
                            reply.Result = returnType.IsGenericType ? returnType.GetProperty(nameof(Task<object>.Result)).GetValue(task) : null;
                        }
                    }
                    catch (Exception ex)
                    {
                        reply.ErrorType = ex.GetType().FullName;
                        reply.Error = ex.Message;
                    }

                    CommandRouterLink.Write(pipe, reply);
                }
                catch (IOException)
                {
                    // The client went away before its reply.
                }
            }
        }

        public void Dispose()
        {
            _Stop.Cancel();
            try
            {
                _Listening?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
        }
    }

    /// <summary>
    /// A call the command router could not carry out: the contract is unknown, its plugin is not running, or the
    /// plugin threw. <see cref="RemoteType"/> names the exception the agent saw.
    /// </summary>
    public class CommandRouterException : Exception
    {
        public CommandRouterException(string remoteType, string message) : base(message)
        {
            RemoteType = remoteType;
        }

        public string RemoteType { get; }
    }
}

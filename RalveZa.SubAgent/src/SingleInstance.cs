using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// Keeps one instance of a program: the first takes the named mutex and listens for the arguments of later
    /// starts, which hand their arguments over and end.
    /// </summary>
    public sealed class SingleInstance : IDisposable
    {
        private readonly string _MutexName;
        private readonly string _PipeName;
        private readonly CancellationTokenSource _Stop = new CancellationTokenSource();
        private Mutex _Mutex;

        public SingleInstance(string mutexId, string sessionAwareId)
        {
            _MutexName = @"Global\" + mutexId;
            _PipeName = mutexId + "." + sessionAwareId;
        }

        /// <summary>
        /// Raised in the first instance with the arguments of a later start.
        /// </summary>
        public event ArgumentsReadyEventHandler ArgumentsReady;

        public StartupResult Startup(string[] args)
        {
            _Mutex = new Mutex(true, _MutexName, out bool createdNew);
            if (createdNew)
            {
                Task.Run(ListenAsync);
                return StartupResult.ContinueStartup;
            }

            _Mutex.Dispose();
            _Mutex = null;
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _PipeName, PipeDirection.Out))
                using (var writer = new StreamWriter(pipe))
                {
                    pipe.Connect(5000);
                    foreach (string arg in args)
                    {
                        writer.WriteLine(arg);
                    }
                }

                return StartupResult.FirstInstanceActivated;
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException)
            {
                return StartupResult.FailedActivateFirstInstance;
            }
        }

        private async Task ListenAsync()
        {
            while (!_Stop.IsCancellationRequested)
            {
                using (var pipe = new NamedPipeServerStream(_PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync(_Stop.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    var arguments = new List<string>();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                        {
                            arguments.Add(line);
                        }
                    }

                    ArgumentsReady?.Invoke(this, new ArgumentsReadyEventArgs(arguments));
                }
            }
        }

        public void Dispose()
        {
            _Stop.Cancel();
            _Mutex?.Dispose();
        }
    }
}

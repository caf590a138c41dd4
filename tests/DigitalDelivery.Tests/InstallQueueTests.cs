using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.SvcPlugin.DownloadAndInstall;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using Xunit;

namespace DigitalDelivery.Tests
{
    /// <summary>128's install queue, driven through a service whose calls are answered by the test.</summary>
    public class InstallQueueTests
    {
        [Fact]
        public async Task AnInstallWhoseStartFailsDoesNotStopTheInstallsQueuedAfterIt()
        {
            var service = DispatchProxy.Create<ID3Service, Service>();
            var answers = (Service)(object)service;
            answers.Failing = Guid.NewGuid();
            var next = Guid.NewGuid();
            using var manager = new DownloadAndInstallMngr(D3Host.Log, null, service, null, null);

            // Both downloads are complete and their installs pending, so resuming queues their installs.
            await manager.ResumeDownloadOrInstallAsync(answers.Failing);
            await manager.ResumeDownloadOrInstallAsync(next);

            Assert.True(answers.Installs.TryTake(out var started, 10000));
            Assert.Equal(next, started);
        }

        public class Service : DispatchProxy
        {
            public Guid Failing;
            public readonly BlockingCollection<Guid> Installs = new();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var id = args?.Length > 0 && args[0] is Guid g ? g : Guid.Empty;
                switch (method.Name)
                {
                    case nameof(ID3Service.ResetInstallStatusToPendingAsync) when id == Failing:
                        return Task.FromException(new InvalidOperationException("The service call failed."));
                    case nameof(ID3Service.StartInstallAsync):
                        Installs.Add(id);
                        return Task.CompletedTask;
                    case nameof(ID3Service.GetDownloadProgressAsync):
                        return Task.FromResult(new DownloadProgress(id, 100, 0, DownloadStatus.Completed, string.Empty));
                    case nameof(ID3Service.GetInstallProgressAsync):
                        return Task.FromResult(new InstallProgress { Id = id, Progress = 100, Status = InstallStatus.Pending });
                }
                return method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
            }
        }
    }
}

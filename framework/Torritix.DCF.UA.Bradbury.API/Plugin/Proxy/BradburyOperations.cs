using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Torritix.DCF.UA.Bradbury.API.Models;
using Torritix.DCF.UA.Bradbury.APIs.Enums;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Verification;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    /// <summary>
    /// The update client the API plugin forwards to: one operation at a time, its results raised
    /// as final progress events. The catalog location comes from the caller or, when none is
    /// given, from the BRADBURY_CATALOG_LOCATION setting (environment).
    /// </summary>
    public static class BradburyOperations
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BradburyOperations));
        private static readonly object _Lock = new object();
        private static CancellationTokenSource _Current;
        private static string _LastCatalogHash;
        private static readonly ConcurrentDictionary<string, DateTime> _LastCheck = new ConcurrentDictionary<string, DateTime>();
        private static readonly ConcurrentDictionary<string, SelfUpdateClient> _SelfUpdateClients = new ConcurrentDictionary<string, SelfUpdateClient>();
        private static readonly ConcurrentDictionary<string, string> _Installed = new ConcurrentDictionary<string, string>();

        public const int ErrorDownload = 1;
        public const int ErrorVerification = 2;
        public const int ErrorCatalog = 3;
        public const int ErrorCancelled = 4;

        public static event EventHandler<OperationProgressChangedEventArgs> RaiseProgressChangedEventProxy;
        public static event EventHandler CatalogChangedEventProxy;
        public static event EventHandler<SelfUpdateNotificationInfo> SelfUpdateNotificationEventProxy;
        public static event EventHandler<TelemetryEvent> TelemetryEventProxy;

        public static Uri CatalogLocation { get; set; } =
            Uri.TryCreate(Environment.GetEnvironmentVariable("BRADBURY_CATALOG_LOCATION"), UriKind.Absolute, out var uri) ? uri : null;

        public static string DownloadFolder { get; set; } = Path.Combine(Path.GetTempPath(), "Bradbury", "Downloads");

        public static Task<CurrentProgressInfo> CheckServiceStateAsync()
        {
            lock (_Lock)
                return Task.FromResult(new CurrentProgressInfo { ServiceState = _Current == null ? ServiceStates.Idle : ServiceStates.Busy });
        }

        public static bool GetApplicableUpdatesDataAsyncPrecheck(string clientRequestID, ApplicationInfo appinfo, ProxyInfo proxyCredentials, Uri catalogLocation, Dictionary<string, object> extendedParameters)
        {
            return !string.IsNullOrEmpty(clientRequestID) && appinfo != null && (catalogLocation ?? CatalogLocation) != null;
        }

        public static bool DownloadUpdatesAsyncPrecheck(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials, Uri catalogLocation, Dictionary<string, object> extendedParameters)
        {
            return !string.IsNullOrEmpty(clientRequestID) && appinfo != null && updateComponents != null && updateComponents.Count > 0;
        }

        public static bool ApplyUpdatesAsyncPrecheck(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials, Uri catalogLocation, Dictionary<string, object> extendedParameters)
        {
            return DownloadUpdatesAsyncPrecheck(clientRequestID, appinfo, updateComponents, proxyCredentials, catalogLocation, extendedParameters);
        }

        /// <summary>
        /// Downloads the catalog and records the check (a changed catalog raises the catalog change event), then has
        /// the update engine read it against this system's inventory: the final event carries the applicable updates,
        /// or why there are none.
        /// </summary>
        public static Task GetApplicableUpdatesDataAsync(string clientRequestID, ApplicationInfo appinfo, ProxyInfo proxyCredentials, Uri catalogLocation, Dictionary<string, object> extendedParameters)
        {
            return RunAsync(clientRequestID, "GetApplicableUpdates", async token =>
            {
                var args = new OperationProgressChangedEventArgs { ClientRequestID = clientRequestID, IsFinalResponse = true };
                string catalog = await DownloadAsync(catalogLocation ?? CatalogLocation, proxyCredentials, token).ConfigureAwait(false);
                _LastCheck[appinfo.Name] = DateTime.Now;
                string hash = Sha256(catalog);
                if (_LastCatalogHash != null && _LastCatalogHash != hash)
                    CatalogChangedEventProxy?.Invoke(null, EventArgs.Empty);
                _LastCatalogHash = hash;
                args.ExtendedApplicableUpdatesData = new ExtendedApplicableUpdatesData();

                // The update engine (142): this system's catalog from the given location only, the inventory, applicability.
                var results = new Torritix.Obviria.Update.ExtendedApplicableUpdatesData();
                InventoryDomain.IsDefaultSourceLocationFromApi = false;
                CatalogInfo catalogInfo = CatalogDomain.GetSystemCatalogInfo(results, appinfo.Name, proxyCredentials, token, (catalogLocation ?? CatalogLocation).ToString(), false, InventoryDomain.GetSystemId(), out PdkCatalog inventoryComponent);
                string inventory = catalogInfo == null ? null : InventoryDomain.GetLatestInventoryXmlFile(appinfo.Name, token, null, proxyCredentials, inventoryComponent);
                if (string.IsNullOrEmpty(inventory))
                {
                    string reason = catalogInfo == null ? "The catalog cannot be used for this system. " + string.Join(" ", results.DiagnosticMessages) : "There is no inventory of this system.";
                    args.ErrorInfo = new ErrorInfo { Code = ErrorCatalog, Message = reason };
                    return args;
                }
                LegacyDcuConfig config = ApplicabilityConfig.GetPdkUpdateConfig(appinfo.Name, proxyCredentials, new LegacyDcuConfigParameters
                {
                    InventoryFilePath = inventory,
                    BaseLocationUri = CatalogDomain.ComputeBaseLocationURI(catalogInfo),
                    SelectedCatalog = catalogInfo,
                    Results = results
                });
                args.ExtendedApplicableUpdatesData.PdkUpdates = Applicability.MapToTorritixUpdateComponentInfos(Applicability.GetPdkUpdates(config, appinfo.Name), config.BaseLocationUri, config)
                    .Select(update => new TorritixUpdatePackageInfo(update)).ToList();
                return args;
            });
        }

        public static Task DownloadUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials, Uri catalogLocation, Dictionary<string, object> extendedParameters)
        {
            return RunAsync(clientRequestID, "DownloadUpdates", token => ProcessAsync(clientRequestID, updateComponents, proxyCredentials, false, token));
        }

        public static Task ApplyUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials, Uri catalogLocation, Dictionary<string, object> extendedParameters)
        {
            return RunAsync(clientRequestID, "ApplyUpdates", token => ProcessAsync(clientRequestID, updateComponents, proxyCredentials, true, token));
        }

        public static Task<DateTime> GetLastCheckForUpdate(string clientRequestID, ApplicationInfo appinfo)
        {
            return Task.FromResult(_LastCheck.TryGetValue(appinfo.Name, out DateTime time) ? time : DateTime.MinValue);
        }

        public static Task<List<string>> GetInstalledComponentList(string clientRequestID, ApplicationInfo appinfo)
        {
            return Task.FromResult(_Installed.Values.ToList());
        }

        public static Task CancelCurrentOperation(string clientRequestID, ApplicationInfo appinfo)
        {
            lock (_Lock)
                _Current?.Cancel();
            return Task.CompletedTask;
        }

        public static Task<bool> RegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, SelfUpdateClient client)
        {
            return Task.FromResult(!string.IsNullOrEmpty(client?.ComponentId) && _SelfUpdateClients.TryAdd(client.ComponentId, client));
        }

        public static Task<bool> UnRegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, string componentId)
        {
            return Task.FromResult(componentId != null && _SelfUpdateClients.TryRemove(componentId, out _));
        }

        private static readonly SemaphoreSlim _Running = new SemaphoreSlim(1, 1);

        private static async Task RunAsync(string clientRequestID, string operation, Func<CancellationToken, Task<OperationProgressChangedEventArgs>> body)
        {
            // One operation at a time: the update engine works in fixed temporary files, and Cancel ends the current one.
            await _Running.WaitAsync().ConfigureAwait(false);
            CancellationTokenSource cts = new CancellationTokenSource();
            lock (_Lock)
                _Current = cts;
            OperationProgressChangedEventArgs args;
            try
            {
                args = await body(cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                args = new OperationProgressChangedEventArgs { ClientRequestID = clientRequestID, IsFinalResponse = true, ErrorInfo = new ErrorInfo { Code = ErrorCancelled, Message = operation + " cancelled" } };
            }
            catch (Exception ex)
            {
                _Logger.Error(operation + " failed", ex);
                args = new OperationProgressChangedEventArgs { ClientRequestID = clientRequestID, IsFinalResponse = true, ErrorInfo = new ErrorInfo { Code = ErrorDownload, Message = ex.Message } };
            }
            finally
            {
                lock (_Lock)
                    _Current = null;
                cts.Dispose();
                _Running.Release();
            }
            TelemetryEventProxy?.Invoke(null, new TelemetryEvent { EventTag = operation, EventInfo = args.ErrorInfo == null ? "Success" : args.ErrorInfo.Message });
            RaiseProgressChangedEventProxy?.Invoke(null, args);
        }

        /// <summary>
        /// Downloads each package and checks its hash and signature; when applying, runs each
        /// verified package silently. Packages that fail a check are not run.
        /// </summary>
        private static async Task<OperationProgressChangedEventArgs> ProcessAsync(string clientRequestID, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxy, bool apply, CancellationToken token)
        {
            var result = new ExtendedUpdatesApplyResult();
            Directory.CreateDirectory(DownloadFolder);
            foreach (TorritixUpdatePackageInfo component in updateComponents)
            {
                token.ThrowIfCancellationRequested();
                var item = new UpdateComponentApplyResult { UpdateComponent = component };
                result.UpdateComponentApplyResultList.Add(item);
                string file = Path.Combine(DownloadFolder, Path.GetFileName(component.Path.LocalPath));
                try
                {
                    using (HttpClient client = CreateClient(proxy))
                    using (Stream source = await client.GetStreamAsync(component.Path, token).ConfigureAwait(false))
                    using (FileStream target = File.Create(file))
                        await source.CopyToAsync(target, token).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    _Logger.Error("Download failed: " + component.Path, ex);
                    item.Code = ErrorDownload;
                    continue;
                }
                if (!Verify(file, component.Hash))
                {
                    item.Code = ErrorVerification;
                    continue;
                }
                if (apply)
                {
                    using (Process process = Process.Start(new ProcessStartInfo(file, "/s") { UseShellExecute = false }))
                    {
                        await process.WaitForExitAsync(token).ConfigureAwait(false);
                        item.Code = process.ExitCode;
                    }
                    if (item.Code == 0)
                        _Installed[component.ReleaseId] = component.Name;
                }
            }
            return new OperationProgressChangedEventArgs { ClientRequestID = clientRequestID, IsFinalResponse = true, ExtendedUpdatesApplyResult = result };
        }

        private static bool Verify(string file, string hash)
        {
            try
            {
                if (!string.IsNullOrEmpty(hash) && !VerificationProvider.VerifyHash(file, hash, HashType.SHA256))
                    return false;
                return VerificationProvider.IsTorritixSigned(file);
            }
            catch (Exception ex)
            {
                _Logger.Error("Verification failed: " + file, ex);
                return false;
            }
        }

        private static async Task<string> DownloadAsync(Uri location, ProxyInfo proxy, CancellationToken token)
        {
            using (HttpClient client = CreateClient(proxy))
                return await client.GetStringAsync(location, token).ConfigureAwait(false);
        }

        private static HttpClient CreateClient(ProxyInfo proxy)
        {
            var handler = new HttpClientHandler();
            if (proxy?.Address != null)
            {
                handler.Proxy = new WebProxy(proxy.Address) { Credentials = proxy.UserName == null ? null : new NetworkCredential(proxy.UserName, proxy.Password) };
                handler.UseProxy = true;
            }
            return new HttpClient(handler);
        }

        private static string Sha256(string text)
        {
            return Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text)));
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core.Configuration;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Downloads catalogs and packages (http(s), file and UNC locations) and extracts cabinet files.
    /// </summary>
    public static class RemoteFile
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RemoteFile));

        /// <summary>The online location packages are downloaded from (host and folder, without protocol).</summary>
        public static string baseDownloadLocation => GlobalCfg.OnlineBaseLocations.FirstOrDefault() ?? string.Empty;

        public static string GetDefaultProtocol(string baseLocation = null, ILog customLogger = null)
        {
            return Uri.UriSchemeHttps;
        }

        public static bool IsValidUri(string path)
        {
            return Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Copies <paramref name="source"/> to <paramref name="localPath"/>. False when the server refuses the file;
        /// a failed transfer throws <see cref="RemoteDownloadException"/>.
        /// </summary>
        public static bool Download(string appName, Uri source, string localPath, ProxyInfo proxyInfo, CancellationToken cancellationToken,
            bool preloadCatalog = false, IProgress<long> progress = null, bool resume = false, ILog customLogger = null)
        {
            ILog log = customLogger ?? _Logger;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                if (source.IsFile)
                {
                    File.Copy(source.LocalPath, localPath, true);
                    return true;
                }

                var handler = new HttpClientHandler();
                if (proxyInfo?.Address != null)
                {
                    handler.Proxy = new WebProxy(proxyInfo.Address) { Credentials = proxyInfo.UserName == null ? null : new NetworkCredential(proxyInfo.UserName, proxyInfo.Password) };
                    handler.UseProxy = true;
                }
                using (var client = new HttpClient(handler))
                using (HttpResponseMessage response = client.GetAsync(source, HttpCompletionOption.ResponseHeadersRead, cancellationToken).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        log.Warn($"[{appName}] Download of {source} refused: {(int)response.StatusCode}");
                        return false;
                    }
                    using (Stream stream = response.Content.ReadAsStream(cancellationToken))
                    using (FileStream file = File.Create(localPath))
                    {
                        stream.CopyTo(file);
                    }
                }
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new RemoteDownloadException("Unable to download " + source + ": " + ex.Message, ex);
            }
        }

        /// <summary>Extracts the file named like <paramref name="destinationPath"/> from the cabinet into its folder.</summary>
        public static bool ExtractSingleFileFromCab(string cabPath, string destinationPath)
        {
            return Expand(cabPath, Path.GetFileName(destinationPath), Path.GetDirectoryName(Path.GetFullPath(destinationPath)), _Logger)
                && File.Exists(destinationPath);
        }

        public static bool ExtractAllFilesFromCab(string cabPath, string destinationFolder, string filter = null, ILog customLogger = null)
        {
            return Expand(cabPath, filter ?? "*", destinationFolder, customLogger ?? _Logger);
        }

        // Windows' expand.exe extracts cabinet files.
        private static bool Expand(string cabPath, string fileName, string destinationFolder, ILog log)
        {
            try
            {
                Directory.CreateDirectory(destinationFolder);
                var startInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "expand.exe"))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                startInfo.ArgumentList.Add(cabPath);
                startInfo.ArgumentList.Add("-F:" + fileName);
                startInfo.ArgumentList.Add(destinationFolder);
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Unable to extract " + cabPath, ex);
                return false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The update plugins known on this system (each in its hood: the plugin and the context the service keeps for it).
    /// </summary>
    public class PluginManager
    {
        public List<PluginHood> PluginHoodList { get; } = new List<PluginHood>();
    }

    public class PluginHood
    {
        public PluginHood(IUpdatePlugin plugin, PluginContext pluginContext)
        {
            Plugin = plugin;
            PluginContext = pluginContext;
        }

        public IUpdatePlugin Plugin { get; }

        public PluginContext PluginContext { get; }
    }

    /// <summary>
    /// A plugin that offers updates of its own components: it names the files it needs (manifest), the service
    /// downloads them, and the plugin answers with the update packages found.
    /// </summary>
    public interface IUpdatePlugin
    {
        Guid UniqueID { get; }

        string DisplayName { get; }

        Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        Task<UpdateFileInfo> GetFileInfoAsync(ResponseInfo responseInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);
    }

    /// <summary>How far a plugin is with a request.</summary>
    public class RequestProgressInfo
    {
        public float Progress { get; set; }
    }

    /// <summary>The files a plugin needs downloaded.</summary>
    public class RequestInfo
    {
        public List<RequestItemInfo> RequestItemList { get; set; } = new List<RequestItemInfo>();
    }

    public class RequestItemInfo
    {
        public Uri RequestUri { get; set; }

        /// <summary>The local file the download is written to.</summary>
        public string FilePathName { get; set; }
    }

    public enum ResponseState
    {
        Error,
        Success
    }

    public class ResponseItemInfo
    {
        public ResponseItemInfo(Uri requestUri, string filePathName, ResponseState state)
        {
            RequestUri = requestUri;
            FilePathName = filePathName;
            State = state;
        }

        public Uri RequestUri { get; }

        public string FilePathName { get; }

        public ResponseState State { get; }
    }

    /// <summary>The service's answer to a manifest: each requested file and whether it was downloaded.</summary>
    public class ResponseInfo
    {
        public ResponseInfo(IReadOnlyList<ResponseItemInfo> responseItemList)
        {
            ResponseItemList = responseItemList;
        }

        public IReadOnlyList<ResponseItemInfo> ResponseItemList { get; }
    }

    /// <summary>The update packages a plugin found.</summary>
    public class UpdateFileInfo
    {
        public Guid Identifier { get; set; }

        public List<ComponentRequestGroupInfo> RequestGroupList { get; set; } = new List<ComponentRequestGroupInfo>();

        public ComponentRequestInfo ToComponentRequestInfo()
        {
            return new ComponentRequestInfo { Identifier = Identifier, RequestGroupList = RequestGroupList };
        }
    }

    public enum HostStage
    {
        Downloaded
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(HostStage stage, ResponseItemInfo responseItem)
        {
            Stage = stage;
            ResponseItem = responseItem;
        }

        public HostStage Stage { get; }

        public ResponseItemInfo ResponseItem { get; }
    }

    /// <summary>What the service keeps for a plugin: its download folder; tells the plugin of each stage reached.</summary>
    public class PluginContext
    {
        public PluginContext(string downloadFolder)
        {
            DownloadFolder = downloadFolder;
        }

        public string DownloadFolder { get; }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public void OnStateChanged(StateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }
    }

    public static class RequestItemInfoEx
    {
        /// <summary>A request is downloaded only from an http(s) location into a file named by the plugin.</summary>
        public static bool IsValid(RequestItemInfo requestInfo, PluginContext pluginContext)
        {
            return requestInfo?.RequestUri != null && requestInfo.RequestUri.IsAbsoluteUri
                && (requestInfo.RequestUri.Scheme == Uri.UriSchemeHttps || requestInfo.RequestUri.Scheme == Uri.UriSchemeHttp)
                && !string.IsNullOrWhiteSpace(requestInfo.FilePathName);
        }

        /// <summary>The answer for a request; a success whose file is not there is an error.</summary>
        public static ResponseItemInfo ToResponseItemInfoWithValidation(RequestItemInfo requestInfo, PluginContext pluginContext, ResponseState state)
        {
            if (state == ResponseState.Success && !System.IO.File.Exists(requestInfo.FilePathName))
            {
                state = ResponseState.Error;
            }
            return new ResponseItemInfo(requestInfo.RequestUri, requestInfo.FilePathName, state);
        }
    }
}

/*
 * Declares a video framework plugin contract with two asynchronous Raise methods, each placed
 * beside an EventHandler event whose name matches it.
 */
using Torritix.Client.Framework.Common;
using System;
using System.Threading.Tasks;

namespace Torritix.UUE.CoreInterfaces.Video
{
    /// <summary>
    /// defines video service properties
    /// </summary>
    public interface IVideoService : IFrameworkPlugin
    {
        Task RaiseApplicationColorAppliedEvent();
        event EventHandler ApplicationColorApplied;

        Task RaiseReEnumerateEvent();
        event EventHandler ReEnumerated;

    }
}

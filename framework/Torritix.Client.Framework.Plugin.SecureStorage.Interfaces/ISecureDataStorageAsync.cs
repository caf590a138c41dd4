using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Plugin.SecureStorage.Interfaces
{
    /// <summary>
    /// Named dictionaries of string values, kept per user (SID) or, with a null SID, for the machine.
    /// </summary>
    public interface ISecureDataStorageAsync : IFrameworkPlugin
    {
        Task<string?> GetAsync(string? sid, Guid dictionaryId, string key);

        Task SetAsync(string? sid, Guid dictionaryId, string key, string value);

        /// <summary>False when the key was not there.</summary>
        Task<bool> RemoveAsync(string? sid, Guid dictionaryId, string key);

        Task<Dictionary<string, string>> GetAllAsync(string? sid, Guid dictionaryId);
    }
}

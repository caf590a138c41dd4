/*
 * Stores typed values through the agent's secure data calls under namespace-prefixed keys. It also
 * keeps an in-memory set of the keys that hold values, and persists a copy of that set under its
 * own key. Every read or write of the in-memory set happens under _keysAccess. Writes to the
 * persisted key list always delete the old copy, save the new one, and only then change the
 * in-memory set. Clear removes every stored value and then saves an empty key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

public sealed partial class PersistentStore : DebugExProperty, IPersistentStore
{
    private readonly IAgent _agent;
    private readonly IDtpLog _log;
    /// <summary>
    /// Name of the entry that holds the persisted key set. It is expanded with the namespace like
    /// any other key.
    /// </summary>
    private readonly string _keysGuid;
    private readonly object _keysAccess = new();
    private readonly HashSet<string> _keys;
    private const string PersistentStoreError = "Persistent Store Failure";

    /// <summary>
    /// Prefix that ExpandKey puts before every key, so stores with different namespaces do not
    /// collide.
    /// </summary>
    private readonly Guid _namespace;

    /// <summary>
    /// The membership check runs under the lock, but the load does not. A key that was never set
    /// throws ArgumentException unwrapped. A failure in the load or in the cast to T is wrapped in
    /// DtpException.
    /// </summary>
    public T GetValue<T>(string key)
    {
        lock (_keysAccess)
        {
            if (!_keys.Contains(key))
            {
                throw new ArgumentException($"Key {key} not found");
            }
        }

        try
        {
            return (T) _agent.SecureDataLoad(typeof(T), ExpandKey(key));
        }
        catch (Exception e)
        {
            throw new DtpException($"Getting Key {key}.", e);
        }
    }

    /// <summary>
    /// Gets if the given key exists in the store.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool ContainsKey(string key)
    {
        lock (_keysAccess)
        {
            return _keys.Contains(key);
        }
    }

    /// <inheritdoc />
    public bool SetValue<T>(string key, T value)
    {
        if (ContainsKey(key))
        {
            throw new InvalidOperationException($"The key {key} already has a value.");
        }

        // Checks the declared type T, not the runtime type of value.
        if (!typeof(T).IsSerializable)
        {
            throw new ArgumentException("Data to store must be serializable");
        }

        try
        {
            var saveValue = _agent.SecureDataSave(value, ExpandKey(key));

            // The key is recorded only when the agent reports success, and the agent's result is
            // returned unchanged. AddAndSaveKey logs its own failures, so true can still be
            // returned when the key list was not updated.
            if (saveValue)
            {
                lock (_keysAccess)
                {
                    //add key to hashset
                    AddAndSaveKey(key);
                }
            }

            return saveValue;
        }
        catch (Exception e)
        {
            throw new DtpException($"Setting key {key}.", e);
        }
    }

    /// <summary>
    /// Attempts to get the value of the given key and return it as a Tuple.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public (bool success, T? value) TryGetValue<T>(string key)
    {
        //check if the key exist first so we can not return an exception
        //Throwing an exception on missing key is expensive
        if (!ContainsKey(key))
        {
            return new (false, default);
        }

        try
        {
            var value = _agent.SecureDataLoad(typeof(T), ExpandKey(key));

            // A stored null is reported the same way as a missing key.
            return value == null ? new (false, default) : new (true, (T?) value);
        }
        //when checking for an invalid key, the agent throws a CryptographicException exception
        catch (Exception)
        {
            return new (false, default);
        }
    }

    public void Remove(string key)
    {
        if (!ContainsKey(key))
        {
            throw new ArgumentException($"Key {key} not found.");
        }

        try
        {
            // The key list is updated before the value is deleted. RemoveAndDeleteKey logs its
            // failures instead of throwing, so the value delete still runs even if the key stays
            // tracked.
            lock (_keysAccess)
            {
                RemoveAndDeleteKey(key);
            }
            _agent.SecureDataDelete(ExpandKey(key));
        }
        catch (Exception e)
        {
            throw new DtpException($"Removing  key {key},", e);
        }
    }

    public void Clear()
    {
        // The list is created only on the first failed delete, so IsValueCreated tells whether any
        // delete failed.
        var exceptions = new Lazy<List<Exception>>(() => new());
            
        lock (_keysAccess)
        {
                
            // Works on a copy of the key set while trying to delete each stored value.
            _keys.ToHashSet()
                .AsEnumerable()
                .ForEach(k =>
                {
                    try
                    {
                        _agent.SecureDataDelete(ExpandKey(k));
                    }
                    catch (Exception e)
                    {
                        exceptions.Value.Add(
                            new DtpException( $"An exception occurred clearing key {k}", e ));
                    }
                });

            // If any delete failed, this throws before _keys is cleared. Every key then stays
            // tracked, including keys whose values were already removed.
            if (exceptions.IsValueCreated)
            {
                throw new AggregateException(exceptions.Value);
            }
            _keys.Clear();
            _agent.SecureDataDelete(ExpandKey(_keysGuid));
               
            //save the emptied key list
            _agent.SecureDataSave(_keys, ExpandKey(_keysGuid));
        }
    }

    private string ExpandKey(string key)
    {
        // For example, namespace G and key "token" become "G:token".
        return $"{this._namespace}:{key}";
    }
        
    /// <summary>
    /// Updates the keys in the agent.
    /// </summary>
    private void AddAndSaveKey(string key)
    {
        try
        {
            // Builds the new set with the key added and persists it before touching _keys. If the
            // save throws, the in-memory set keeps its old contents.
            var updatedList = new HashSet<string>(_keys)
                              {
                                  key
                              };
            _agent.SecureDataDelete(ExpandKey(_keysGuid));
            _agent.SecureDataSave(updatedList, ExpandKey(_keysGuid));
            _keys.Add(key);
        }
        catch (Exception ex)
        {
            _log.Error(PersistentStoreError).Debug("Failed to store key " + key + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Updates the keys in the agent.
    /// </summary>
    private void RemoveAndDeleteKey(string key)
    {
        try
        {
            // Does the same as AddAndSaveKey with the key removed. _keys changes only after the
            // new list has been saved.
            var updatedList = new HashSet<string>(_keys);
            updatedList.Remove(key);
            _agent.SecureDataDelete(ExpandKey(_keysGuid));
            _agent.SecureDataSave(updatedList, ExpandKey(_keysGuid));
            _keys.Remove(key);
        }
        catch (Exception ex)
        {
            _log.Error(PersistentStoreError).Debug("Failed to remove key " + key + ": " + ex.Message);
        }
    }
}

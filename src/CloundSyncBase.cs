/*
 * Keeps a string key/value store in memory, optionally mirrored to PlayerPrefs, and syncs it with
 * PlayFab user data. Load brings every server key in as already synced. SetValue and DeleteValue
 * mark keys dirty, and Update sends the pending changes through Sync and the SyncData coroutine
 * two seconds after the latest one. Each key in data has an entry in synced, and delete holds keys
 * to remove from the server on the next request. Only one request runs at a time, guarded by
 * _syncing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

public class CloundSyncBase : MonoBehaviour
{
    /// <summary>
    /// When false, Connect does nothing.
    /// </summary>
    public bool autoLoad = true;
    /// <summary>
    /// When false, changes are sent only by an explicit Sync call.
    /// </summary>
    public bool autoSync = true;
    /// <summary>
    /// When true, every value written is also saved to PlayerPrefs under "[cs]." plus the key, and
    /// GetValue falls back to that copy for keys not in memory.
    /// </summary>
    public bool cacheData = true;
    public bool keepAlive = true;

    private bool _loaded;
    private bool _connected;
    private bool _syncing;

    /// <summary>
    /// Time of the latest change, or 0 when nothing is waiting for an automatic sync.
    /// </summary>
    private float _lastDirty = 0;

    protected Dictionary<string, string> data = new Dictionary<string, string>();
    protected Dictionary<string, bool> synced = new Dictionary<string, bool>();
    protected Dictionary<string, bool> delete = new Dictionary<string, bool>();

    void Start()
    {
        // Keeps the object, and with it the in-memory data, alive across scene loads.
        if(keepAlive)
            DontDestroyOnLoad(this.gameObject);
    }

    void Update()
    {
        // Each change resets _lastDirty, so a sync fires once changes stop for two seconds: values
        // set at 10.0 s and 11.5 s go out in one request after 13.5 s.
        if (autoSync && _lastDirty > 0 && _lastDirty + 2.0f < Time.unscaledTime)
        {
            // If a request is still running, the check is pushed out: _lastDirty becomes now plus
            // 4, so the next attempt comes 6 seconds later.
            if (_syncing)
            {
                //wait for OK
                _lastDirty = Time.unscaledTime + 4.0f;
            }
            else
            {
                // Cleared before Sync, so a failed request is retried only after the next change
                // or an explicit Sync call.
                _lastDirty = 0;
                Sync();
            }
        }
    }

    /// <summary>
    /// An override that skips the base call stops automatic sync, since only this sets _lastDirty.
    /// </summary>
    protected virtual void OnDirty(string key)
    {
        _lastDirty = Time.unscaledTime;
    }

    protected virtual void OnLoaded()
    {

    }

    IEnumerator SyncData()
    {
        _syncing = true;
        Debug.Log("Syncing...");
        // The request is built after the end of the frame, so several SetValue calls in the same
        // frame go out together.
        yield return new WaitForEndOfFrame();

        UpdateUserDataRequest request = new UpdateUserDataRequest();
        request.Data = new Dictionary<string, string>();
        // Copied into a list so that only the deletions sent now are cleared on success, not ones
        // queued while the request runs.
        List<string> deleteKeys = new List<string>(delete.Keys);
        request.KeysToRemove = deleteKeys;
        foreach (string k in synced.Keys)
        {
            if (synced[k] == false)
            {
                request.Data.Add(k, data[k]);
            }
        }
        PlayFabClientAPI.UpdateUserData(request,
            (UpdateUserDataResult result) =>
            {
                // Keys are copied first because changing a dictionary value while iterating its
                // Keys breaks the enumerator. Only keys sent with the value they still hold count
                // as synced; a change made while the request ran waits for the next sync.
                List<string> syncKeys = new List<string>();
                foreach (string k in synced.Keys)
                {
                    if (request.Data.ContainsKey(k) && request.Data[k] == data[k])
                        syncKeys.Add(k);
                }
                foreach (string k in syncKeys)
                {
                    synced[k] = true;
                }
                foreach (string k in deleteKeys)
                {
                    delete.Remove(k);
                }
                Debug.Log("Syncing COMPLETE");
                _syncing = false;
            },
            (PlayFabError error) =>
            {
                // Nothing is cleared here, so unsynced keys and pending deletions go out with the
                // next request.
                Debug.LogWarning("Error updating data: " + error.ErrorMessage);
                _syncing = false;
                Debug.Log("Syncing FAILED!");
            }, null);
    }

    public void Connect()
    {
        if (autoLoad)
            Load();
    }

    public bool IsConnected()
    {
        return _connected;
    }

    public bool IsLoaded()
    {
        return _loaded;
    }

    /// <summary>
    /// True when no key in memory has an unsent value; an empty store counts as synced, and pending
    /// deletions are not considered.
    /// </summary>
    public bool IsSynced()
    {
        foreach (string k in data.Keys)
        {
            if (!IsSynced(k))
                return false;
        }
        return true;
    }

    public bool IsSynced(string key)
    {
        if (synced.ContainsKey(key))
        {
            return synced[key];
        }
        return false;
    }

    public void Sync()
    {
        if (IsSynced() && delete.Count == 0)
        {
            //nothing to do..
            return;
        }

        // A call made while a request is running is dropped, not queued.
        if (_syncing)
        {
            return;
        }

        _syncing = true;
        StartCoroutine(SyncData());
    }



    /// <summary>
    /// Server values are stored as already synced, then the app version is written through
    /// SetValue, which queues a sync only when it differs. On error _loaded is false and OnLoaded
    /// is not called.
    /// </summary>
    public void Load()
    {
        GetUserDataRequest request = new GetUserDataRequest();
        PlayFabClientAPI.GetUserData(request,
            (GetUserDataResult result) =>
            {
                _loaded = true;
                foreach (string k in result.Data.Keys)
                {
                    SysLoadSetValue(k, result.Data[k].Value);
                }
                SetValue("appversion", CoreX.CxApi.Settings.GetAppVersion());

                OnLoaded();
            },
            (PlayFabError error) =>
            {
                Debug.LogWarning("Error gettings user data: " + error.ErrorMessage);
                _loaded = false;
            }, null);

    }

    public bool HasCache()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString("[cs-set]"));
    }

    /// <summary>
    /// With includeCache, a key missing from memory counts only if its cached value is non-empty,
    /// so deleted keys report false.
    /// </summary>
    public bool HasValue(string key, bool includeCache = false)
    {
        if (data.ContainsKey(key))
        {
            return true;
        }
        else if (includeCache && HasCache())
        {
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("[cs]." + key)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Memory comes first, then the cache when cacheData is on. An empty or missing result gives
    /// defaultValue, including when cacheData is off and val stays empty.
    /// </summary>
    public string GetValue(string key, string defaultValue = null)
    {
        string val = string.Empty;
        if (data.ContainsKey(key))
        {
            val = data[key];
        }
        else if (cacheData)
        {
            val = PlayerPrefs.GetString("[cs]." + key, defaultValue);
        }


        if (string.IsNullOrEmpty(val))
        {
            val = defaultValue;
        }

        return val;
    }

    public void SetValue(string key, string val)
    {
        if (cacheData)
        {
            PlayerPrefs.SetString("[cs-set]", "true");
            PlayerPrefs.SetString("[cs]." + key, val);
            PlayerPrefs.Save();
        }
        // A key set again after DeleteValue is no longer removed from the server.
        delete.Remove(key);
        if (data.ContainsKey(key))
        {
            // Writing an unchanged value keeps the sync state and does not restart the timer.
            if (data[key] != val)
            {
                synced[key] = false;
                OnDirty(key);
            }
            data[key] = val;
        }
        else
        {
            synced.Add(key, false);
            data.Add(key, val);
            OnDirty(key);
        }
    }

    public void DeleteValue(string key)
    {
        // Removed here and from the cache now, and from the server on the next sync.
        data.Remove(key);
        synced.Remove(key);
        if (cacheData)
        {
            PlayerPrefs.SetString("[cs]." + key, string.Empty);
        }
        // The key is sent in KeysToRemove on the next request even if the server never had it.
        delete[key] = true;
        OnDirty(key);
    }

    /// <summary>
    /// Caches server values the way SetValue does, but marks them synced and never calls OnDirty,
    /// so loading sends nothing back.
    /// </summary>
    private void SysLoadSetValue(string key, string val)
    {
        if (cacheData)
        {
            PlayerPrefs.SetString("[cs-set]", "true");
            PlayerPrefs.SetString("[cs]." + key, val);
            PlayerPrefs.Save();
        }
        if (data.ContainsKey(key))
        {
            synced[key] = true;
            data[key] = val;
        }
        else
        {
            synced.Add(key, true);
            data.Add(key, val);
        }

    }
}

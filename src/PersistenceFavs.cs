/*
 * Keeps the user's favourites in a per-user App42 document, with a PlayerPrefs copy under
 * "cache.user-favs" as a fallback. A failed Push can save the exported favourites there, and the
 * next Fetch prefers that copy over the server one. This keeps offline changes until a later
 * successful push or server load clears the cache.
 */
using System.IO;
using UnityEngine;

public class PersistenceFavs : PersistenceHandlerBase
{
    public PersistenceFavs()
    {
        SetCapabilities(true, true, true);
    }

    public override void Fetch(System.Action<object> resultOK, System.Action<object> failed, bool allowCache = true)
    {
        App42Helper.FetchUserDoc(null,
            delegate (object ok) {
                // The cache is consulted only after the server fetch succeeds; if the server call
                // fails, failed fires even when a cache exists.
                bool needsLoad = true;

                // prefer the cached version when one is present
                if (HasCache() && allowCache)
                {
                    if (LoadCache())
                    {
                        needsLoad = false;
                        if (resultOK != null) resultOK(null);
                    }
                    else
                    {
                        Debug.Log("Failed to load from cache (user-favs");
                        needsLoad = true;
                    }
                }

                if (needsLoad)
                {
                    com.shephertz.app42.paas.sdk.csharp.storage.Storage storageObj = (com.shephertz.app42.paas.sdk.csharp.storage.Storage)ok;
                    string asJson = storageObj.GetJsonDocList()[0].GetJsonDoc();

                    // When the server JSON cannot be imported, a single "My Favorites" channel is
                    // added, so a user with no importable document starts with one favourites
                    // channel.
                    if (!DataApi360.ImportAllFavs(asJson))
                    {
                        DataApi360.favs.Add(ChannelData.Create("My Favorites", true));
                    }
                    // Clearing after a server load also drops any cache that was skipped because
                    // allowCache was false.
                    ClearCache();

                    if (resultOK != null) resultOK(null);
                }
            },
            delegate (object fail) {
                if (failed != null) failed(null);
            }
        );
    }

    public override void Push(System.Action<object> resultOK, System.Action<object> failed, bool cacheIfFailed = true)
    {
        string exported = DataApi360.ExportAllFavs();

        App42Helper.PushUserDoc(null, exported,
            delegate (object ok) {
                ClearCache();
                if (resultOK != null) resultOK(null);
            },
            delegate (object fail) {
                // Caching on failure keeps the unsent export, so a later Fetch restores it instead
                // of the older server copy.
                if (cacheIfFailed)
                {
                    SaveCache();
                }
                if (failed != null) failed(null);
            }
        );
    }

    public override void Cache()
    {
        SaveCache();
    }

    public override bool HasCache()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString("cache.user-favs", ""));
    }

    void ClearCache()
    {
        PlayerPrefs.SetString("cache.user-favs", "");
    }

    bool LoadCache()
    {
        return DataApi360.ImportAllFavs(PlayerPrefs.GetString("cache.user-favs"));
    }

    bool SaveCache()
    {
        PlayerPrefs.SetString("cache.user-favs", DataApi360.ExportAllFavs());
        // Always reports success, and PlayerPrefs.Save is not called here.
        return true;
    }
}

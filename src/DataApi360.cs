/*
 * Holds the app's catalogue in static state (channel groups, favourites, to-dos and settings),
 * together with named persistence handlers that fetch, push and cache it. ApplyContentFilter
 * prunes the groups in place for the current brand, store and player support. It also flags each
 * surviving channel as new or updated against hashes kept in PlayerPrefs. The Export and Import
 * methods convert the lists to and from JSON wrapped in a single "content" property. The focused
 * channel is tracked through GetCurrentChannel and SetCurrentChannel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using CoreX;
using com.shephertz.app42;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.user;
using com.shephertz.app42.paas.sdk.csharp.storage;
using Newtonsoft.Json;

public class DataApi360
{
    /// <summary>
    /// Replaced wholesale by ImportAllChannelGroups, so code that kept the old list object goes on
    /// reading the old data.
    /// </summary>
    public static List<ChannelGroupData> channelgroups = new List<ChannelGroupData>();
    /// <summary>
    /// Replaced wholesale by ImportAllFavs, with the same effect on held references.
    /// </summary>
    public static List<ChannelData> favs = new List<ChannelData>();
    public static List<ToDoData> todos = new List<ToDoData>();
    public static Dictionary<string, string> settings = new Dictionary<string, string>();

    private static ChannelData _currentChannel;
    private static AppConfigData _appConfig;
    /// <summary>
    /// Names are unique because RegisterSource uses Dictionary.Add, which throws on a repeat.
    /// </summary>
    private static Dictionary<string, PersistenceHandlerBase> _sources = new Dictionary<string, PersistenceHandlerBase>();

    /// <summary>
    /// The "brand" setting, or "360" when unset; it selects the config asset and is matched against
    /// brands lists during filtering.
    /// </summary>
    public static string GetAppBrandId()
    {
        string v = CxApi.Settings.GetVariable("brand");
        if (string.IsNullOrEmpty(v))
        {
            v = "360";
        }
        return v;
    }

    /// <summary>
    /// The build target name in lower case, matched against stores lists during filtering.
    /// </summary>
    public static string GetStoreId()
    {
        return CxApi.Settings.BuildProfile.target.ToString().ToLower();
    }

    /// <summary>
    /// Falls back to a generated id when the device reports none; App42Helper uses the result as
    /// the login name.
    /// </summary>
    public static string GetUniqueUserId()
    {
        string id = SystemInfo.deviceUniqueIdentifier;
        if (string.IsNullOrEmpty(id))
        {
            id = CxApi.GetGeneratedUserId();
        }
        return id;
    }

    /// <summary>
    /// Loaded from Resources/Settings/AppConfigs/ plus the brand id. A missing asset leaves the
    /// cache null, so each later call tries the load again.
    /// </summary>
    public static AppConfigData GetAppConfigData()
    {
        if (_appConfig != null)
        {
            return _appConfig;
        }

        _appConfig = Resources.Load<AppConfigData>("Settings/AppConfigs/" + GetAppBrandId());
        return _appConfig;
    }

    public static ChannelData GetCurrentChannel()
    {
        return _currentChannel;
    }

    public static void SetCurrentChannel(ChannelData cd)
    {
        _currentChannel = cd;
    }

    public static void ClearAllData()
    {
        channelgroups.Clear();
        favs.Clear();
        todos.Clear();
    }

    /// <summary>
    /// Prunes innermost first: content, then channels, then groups. A channel whose content was all
    /// removed then fails the empty check and is dropped, and a group emptied that way is dropped
    /// in turn.
    /// </summary>
    public static void ApplyContentFilter()
    {
        for (int g = 0; g < channelgroups.Count; g++)
        {
            ChannelGroupData cg = channelgroups[g];
            for (int c = 0; c < cg.channels.Count; c++)
            {
                ChannelData cd = cg.channels[c];
                for (int co = 0; co < cd.content.Count; co++)
                {
                    ContentData cod = cd.content[co];
                    
                    if (!CheckFilterContent(cod))
                    {
                        // Stepping the index back after RemoveAt keeps the element that slides
                        // into this slot from being skipped; c-- and g-- below do the same.
                        cd.content.RemoveAt(co);
                        co--;
                    }
                }

                if (!CheckFilterChannel(cg, cd))
                {
                    cg.channels.RemoveAt(c);
                    c--;
                }
            }

            if (!CheckFilterGroup(cg))
            {
                channelgroups.RemoveAt(g);
                g--;
                continue;
            }
        }
    }

    /// <summary>
    /// A group survives only if its brands and stores lists, when set, contain the current ids, and
    /// it still has channels. Matching is a substring test on the lower-cased list, so brands
    /// "360,kids" keeps the group for brand "360".
    /// </summary>
    private static bool CheckFilterGroup(ChannelGroupData cgd)
    {
        if (!string.IsNullOrEmpty(cgd.brands))
        {
            if (!cgd.brands.ToLower().Contains(GetAppBrandId()))
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(cgd.stores))
        {
            if (!cgd.stores.ToLower().Contains(GetStoreId()))
            {
                return false;
            }
        }

        if (cgd.channels == null)
        {
            return false;
        }

        if (cgd.channels.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same brand, store and emptiness tests as for groups, plus the requires field.
    /// </summary>
    private static bool CheckFilterChannel(ChannelGroupData group, ChannelData cd)
    {
        if (!string.IsNullOrEmpty(cd.brands))
        {
            if (!cd.brands.ToLower().Contains(GetAppBrandId()))
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(cd.stores))
        {
            if (!cd.stores.ToLower().Contains(GetStoreId()))
            {
                return false;
            }
        }

        if (cd.content == null)
        {
            return false;
        }

        if (cd.content.Count == 0)
        {
            return false;
        }

        // Any requirement that does not contain "vrad" removes the channel; a vrad requirement
        // keeps it only while VR trailers are running.
        if (!string.IsNullOrEmpty(cd.requires))
        {
            if (cd.requires.ToLower().Contains("vrad"))
            {
                if (!AdLoader.RunningVRTrailers())
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // Freshness is worked out only for channels that pass every test.
        ApplyContentFreshness(group, cd);

        return true;
    }

    /// <summary>
    /// Keeps Video360 and Video2D, and VRAd only while VR trailers run. Every image and music type
    /// is dropped, as are items using the Club360, Emulate2dTo360 or StaticFullscreen players,
    /// whatever their type.
    /// </summary>
    private static bool CheckFilterContent(ContentData content)
    {
        if (content.type == ContentData.ContentInfoType.VRAd)
        {
            if (!AdLoader.RunningVRTrailers())
            {
                return false;
            }
        }
        if (content.type == ContentData.ContentInfoType.Image)
        {
            return false;
        }
        if (content.type == ContentData.ContentInfoType.Image360)
        {
            return false;
        }
        if (content.type == ContentData.ContentInfoType.MusicAudio)
        {
            return false;
        }
        if (content.type == ContentData.ContentInfoType.MusicVideo2D)
        {
            return false;
        }
        if (content.playerType == ContentData.PlayerType.Club360)
        {
            return false;
        }
        if (content.playerType == ContentData.PlayerType.Emulate2dTo360)
        {
            return false;
        }
        if (content.playerType == ContentData.PlayerType.StaticFullscreen)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets isNew when the channel has no stored hash and isUpdated when its hash differs from the
    /// stored one, then stores the new hash.
    /// </summary>
    private static void ApplyContentFreshness(ChannelGroupData group, ChannelData cd)
    {
        // check cache for freshness
        // based on title and not URL..
        string cleanTitle = group.title + cd.title;
        // Group "Top Picks" with channel "Sci & Fi" gives "toppicksscifi", stored as
        // "app.h.toppicksscifi"; titles differing only by spaces, & or + share a key.
        cleanTitle = cleanTitle.ToLower();
        cleanTitle = cleanTitle.Replace(" ", string.Empty);
        cleanTitle = cleanTitle.Replace("&", string.Empty);
        cleanTitle = cleanTitle.Replace("+", string.Empty);
        // Both flags are reset before serialising so that the previous result cannot change the
        // hash.
        cd.isNew = false;
        cd.isUpdated = false;
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(cd);
        // The hash covers every serialised field, content included, so any edit marks the channel
        // updated. It must be the same in every process, which string.GetHashCode is not on .NET.
        string newHash = Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(json)));

        // On these sessions the flags stay false, so a fresh install or an update does not mark
        // the whole catalogue as new.
        if (CxApi.IsFirstSession() || CxApi.IsUpdateSession())
        {
            // on first app run or app udate - just store the hash - never mark clips as needing freshness
            PlayerPrefs.SetString("app.h." + cleanTitle, newHash);
        }
        else
        {

            string cacheHash = PlayerPrefs.GetString("app.h." + cleanTitle, string.Empty);
            if (string.IsNullOrEmpty(cacheHash))
            {
                cd.isNew = true;
            }
            else
            {
                cd.isUpdated = newHash != cacheHash;
            }
            // Saved right away, so a later run with unchanged data reports neither flag.
            PlayerPrefs.SetString("app.h." + cleanTitle, newHash);

        }


    }

    /// <summary>
    /// Matches by reference, not by title. Returns the index into channelgroups, or -1 for null,
    /// favourites channels and anything outside the groups.
    /// </summary>
    public static int GetChannelGroupForChannel(ChannelData c)
    {
        int g = 0;
        foreach (ChannelGroupData cg in channelgroups)
        {
            foreach (ChannelData cd in cg.channels)
            {
                if (cd == c)
                {
                    return g;
                }
            }
            g++;
        }
        return -1;
    }

    /// <summary>
    /// True if any content in any favourites channel has exactly this URL.
    /// </summary>
    public static bool IsFavorite(string url)
    {
        foreach (ChannelData cd in favs)
        {
            for (int i = 0; i < cd.content.Count; i++)
            {
                if (cd.content[i].url == url)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static ChannelData GetFirstChannelForFavorite(string url)
    {
        ChannelData cr = null;
        foreach (ChannelData cd in favs)
        {
            if (cd.HasContent(url))
            {
                cr = cd;
                break;
            }
        }
        return cr;
    }

    /// <summary>
    /// Adds the URL to favs[channel] if it is absent, otherwise removes it, then caches through the
    /// "user-favs" source. Returns true only when it added. With no favourites channels it does
    /// nothing and returns false. GetSource throws if "user-favs" is not registered.
    /// </summary>
    public static bool ToggleFavorite(string url, string title, ContentData.ContentInfoType type, int channel = 0)
    {
        if (favs.Count > 0)
        {
            if (!favs[channel].HasContent(url))
            {
                favs[channel].AddContent(url, title, type);
                DataApi360.GetSource("user-favs").Cache();
                return true;
            }
            else
            {
                favs[channel].RemoveContent(url);
                DataApi360.GetSource("user-favs").Cache();
                return false;
            }
        }
        return false;
    }

    private static Action<object> resultCallback;
    private static Action<object> failedCallback;

    /// <summary>
    /// On success the whole list is replaced; bad JSON or a missing content property returns false
    /// and keeps the current list.
    /// </summary>
    public static bool ImportAllTodos(string json)
    {
        try
        {
            SerializationWrapper<List<ToDoData>> data = JsonConvert.DeserializeObject<SerializationWrapper<List<ToDoData>>>(json);
            if (data.content != null)
            {
                todos = data.content;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same contract as ImportAllTodos, for the favourites.
    /// </summary>
    public static bool ImportAllFavs(string json)
    {
        try
        {
            SerializationWrapper<List<ChannelData>> data = JsonConvert.DeserializeObject<SerializationWrapper<List<ChannelData>>>(json);
            if (data.content != null)
            {
                favs = data.content;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Produces {"content": [...]} with nulls turned into empty strings; any serialisation error
    /// gives an empty string.
    /// </summary>
    public static string ExportAllFavs()
    {
        try
        {
            SerializationWrapper<List<ChannelData>> data = new SerializationWrapper<List<ChannelData>>();
            data.content = favs;

            string json = JsonConvert.SerializeObject(data);
            return FixJsonExport(json);
        }
        catch { }


        return string.Empty;
    }

    public static string ExportAllChannelGroups()
    {
        try
        {
            SerializationWrapper<List<ChannelGroupData>> data = new SerializationWrapper<List<ChannelGroupData>>();
            data.content = channelgroups;

            string json = JsonConvert.SerializeObject(data);
            return FixJsonExport(json);
        }
        catch { }
        return string.Empty;
    }

    /// <summary>
    /// Example: {"a":null,"b":"null"} becomes {"a":"","b":"null"}. Every bare null is replaced,
    /// whatever the field's type.
    /// </summary>
    private static string FixJsonExport(string json)
    {
        // this is required as my hand rolled NULL to "" ends up null in C# and not string.empty
        // Strings are matched whole, so only null values are replaced and not "null" inside a text.
        return System.Text.RegularExpressions.Regex.Replace(json, "\"(?:[^\"\\\\]|\\\\.)*\"|null", m => m.Value == "null" ? "\"\"" : m.Value);
    }
    /// <summary>
    /// Same contract as ImportAllTodos; no filtering happens here, so ApplyContentFilter has to run
    /// separately.
    /// </summary>
    public static bool ImportAllChannelGroups(string json)
    {
        try
        {
            SerializationWrapper<List<ChannelGroupData>> data = JsonConvert.DeserializeObject<SerializationWrapper<List<ChannelGroupData>>>(json);
            if (data.content != null)
            {
                channelgroups = data.content;
            }
            else
            {
                return false;
            }

        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Takes a bare group object, not the content wrapper, and appends it without filtering; unlike
    /// the other imports, parse errors are not caught.
    /// </summary>
    public static ChannelGroupData ImportAddChannelGroup(string json)
    {
        ChannelGroupData cgd = JsonConvert.DeserializeObject<ChannelGroupData>(json);
        if (cgd != null)
        {
            channelgroups.Add(cgd);
        }
        return cgd;
    }

    /// <summary>
    /// Delegates to the handler registered under source; an unknown or null handler calls failed
    /// with null.
    /// </summary>
    public static void Fetch(string source, Action<object> resultOK, Action<object> failed)
    {
        if (_sources.ContainsKey(source) && _sources[source] != null)
        {
            _sources[source].Fetch(resultOK, failed, true);
        }
        else
        {
            if (failed != null)
            {
                failed(null);
            }
        }
    }

    public static void Push(string source, Action<object> resultOK, Action<object> failed)
    {
        if (_sources.ContainsKey(source) && _sources[source] != null)
        {
            _sources[source].Push(resultOK, failed, true);
        }
        else
        {
            if (failed != null)
            {
                failed(null);
            }
        }
    }

    public static bool HasSources()
    {
        return _sources.Count > 0;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unregistered name instead of returning null.
    /// </summary>
    public static PersistenceHandlerBase GetSource(string source)
    {
        return _sources[source];
    }

    public static void RegisterSource(string sourceName, PersistenceHandlerBase sourceHandler)
    {
        _sources.Add(sourceName, sourceHandler);
    }

    /// NOTE - Testing only!
    public static void TestToJson()
    {
        // Round trip: after the legacy fetch, group 0 is serialised, all data is cleared and the
        // group is re-imported, and its first channel title is logged. At least one group with one
        // channel is needed.
        PersistenceHandlerBase legacyChannels = new PersistenceLegacyChannels();
        legacyChannels.Fetch(
            result => {

                // serialize one group and import it back
                ChannelGroupData cgt = channelgroups[0];
                string json2 = JsonConvert.SerializeObject(cgt);
                Debug.Log(json2);
                ClearAllData();
                ChannelGroupData newCg = ImportAddChannelGroup(json2);
                Debug.Log(newCg.channels[0].title);
            },
            error => {
            },
            true
            );
    }


}

/// <summary>
/// Its single content property is the outer JSON object that the Import and Export methods read and
/// write.
/// </summary>
public class SerializationWrapper<T>
{
    public T content;
}

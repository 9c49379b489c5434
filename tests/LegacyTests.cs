/*
 * Covers data written by older app versions and the PlayFab-backed CloundSyncBase store. Legacy
 * channels are fetched and reshaped into one channel group, legacy "[fav]N" user-data entries are
 * migrated into favourites on an update start, and the store is checked loading, holding back,
 * syncing and deleting keys. The helpers log in, write user data through PlayFabClientAPI and read
 * the player file the test server keeps for "test-device", so assertions check what was really
 * stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreX;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

public class LegacyTests : AppHost
{
    static void Login()
    {
        // The success callback is null; any login error fails the test at once.
        PlayFabHelper.Authenticate(null, e => Assert.Fail("login failed"));
    }

    static void PutUserData(Dictionary<string, string> data)
    {
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, r => { }, e => Assert.Fail(e.ErrorMessage));
    }

    JObject PlayerData()
    {
        return (JObject)JObject.Parse(File.ReadAllText(ServerFile("PlayFab", "players", "test-device.json")))["data"];
    }

    /// <summary>
    /// One legacy favourite as JSON: a channel holding a single item whose url is "u-" plus the
    /// title.
    /// </summary>
    static string Fav(string title)
    {
        return "{\"title\":\"" + title + "\",\"content\":[{\"title\":\"v\",\"url\":\"u-" + title + "\",\"type\":1}]}";
    }

    [Fact]
    public void LegacyChannelsBecomeOneGroupOfChannelsBrandChannelsAndSettings()
    {
        StartApp();
        DataApi360.channelgroups.Clear();
        object failure = "none";
        // failure starts as "none", so null afterwards proves the success callback ran; the second
        // fetch, with an empty device id, must succeed too.
        DataApi360.Fetch("legacy-channels", ok => failure = null, e => failure = e);
        Assert.Null(failure);
        SystemInfo.deviceUniqueIdentifier = string.Empty;
        DataApi360.Fetch("legacy-channels", ok => failure = null, e => failure = e);
        Assert.Null(failure);

        ChannelGroupData group = DataApi360.channelgroups[0];
        Assert.Equal("Channels", group.title);
        Assert.Equal(new[] { "Nature", "Kix Stage" }, group.channels.Select(c => c.title));
        Assert.False(group.channels[0].isBrandChannel);
        Assert.True(group.channels[1].isBrandChannel);
        Assert.Equal("vrkix", group.channels[1].brands);
        Assert.Equal("Welcome back", DataApi360.settings["[sys]motd"]);
        ContentData forest = group.channels[0].content[1];
        Assert.Equal(("Forest", ContentData.ContentInfoType.Video2D), (forest.title, forest.type));
        Assert.Equal(ContentData.PlayerType.Cinema360, group.channels[0].content[0].playerType);
    }

    [Fact]
    public void TestToJsonRoundTripsTheFirstLegacyGroup()
    {
        DataApi360.TestToJson();
        Assert.Equal("Nature", DataApi360.channelgroups.Single().channels[0].title);
        Assert.Equal(2, DataApi360.channelgroups[0].channels[0].content.Count);
    }

    [Fact]
    public void AnUpdateStartMigratesLegacyFavouritesInSlotOrderAndPushesThem()
    {
        StartApp();
        Login();
        // Slots are written out of order, with an empty slot 1 and a key outside the "[fav]"
        // prefix; migration must order by slot number (0, 2, 10, not text order) and skip the
        // other two.
        PutUserData(new Dictionary<string, string> { { "[fav]10", Fav("Ten") }, { "[fav]0", Fav("Zero") }, { "[fav]2", Fav("Two") }, { "[fav]1", "" }, { "other", "x" } });
        Restart();
        // A raised appVersion makes this an update start; without a device id the migration cannot
        // read the data, the start ends in "fetch-failed" and "favs-updated" is set to -1, and the
        // start after that, with the id, does migrate.
        CxApi.Settings.Current.appVersion = "3.0.0";
        SystemInfo.deviceUniqueIdentifier = string.Empty;

        Assert.Equal("fetch-failed", StartApp());
        Assert.Equal(-1, PlayerPrefs.GetInt("favs-updated", 0));

        Restart();
        CxApi.Settings.Current.appVersion = "3.0.0";
        SystemInfo.deviceUniqueIdentifier = "test-device";
        Assert.Equal("menu", StartApp());
        Assert.Equal(new[] { "Zero", "Two", "Ten" }, DataApi360.favs.Select(f => f.title));
        Assert.True(DataApi360.favs.All(f => f.isFavs));
        Assert.Equal(1, PlayerPrefs.GetInt("favs-updated", 0));
        string pushed = File.ReadAllText(ServerFile("App42", "userData", App42Helper.USERFAVSDOCID + ".json"));
        Assert.Equal(new[] { "Zero", "Two", "Ten" }, JObject.Parse(pushed)["content"].Select(c => (string)c["title"]));
    }

    [Fact]
    public void AnUpdateStartWithNoLegacyFavouritesStartsMyFavorites()
    {
        // With no legacy entries, an update start still creates the single "My Favorites" channel
        // and sets the flag to 1.
        StartApp();
        Restart();
        CxApi.Settings.Current.appVersion = "3.0.0";
        Assert.Equal("menu", StartApp());
        Assert.Equal("My Favorites", DataApi360.favs.Single().title);
        Assert.Equal(1, PlayerPrefs.GetInt("favs-updated", 0));
    }

    [Fact]
    public void TheSyncedStoreLoadsDebouncesSyncsAndDeletes()
    {
        Login();
        PutUserData(new Dictionary<string, string> { { "colour", "red" }, { "gone", "soon" } });
        // After one frame and Connect the store is loaded and the existing "colour" counts as
        // synced; "appversion" is not synced until a later sync writes it, seen after 30 frames.
        CloundSyncBase store = new GameObject("sync").AddComponent<CloundSyncBase>();
        Frames(1);
        store.Connect();
        Assert.True(store.IsLoaded());
        Assert.True(store.IsSynced("colour"));
        Assert.False(store.IsSynced("appversion"));
        Frames(30);
        Assert.Equal("2.4.0", (string)PlayerData()["appversion"]);

        // "colour" is changed on the server directly; the assertions below expect the store's
        // later sync to leave "blue" in place.
        JObject player = JObject.Parse(File.ReadAllText(ServerFile("PlayFab", "players", "test-device.json")));
        player["data"]["colour"] = "blue";
        File.WriteAllText(ServerFile("PlayFab", "players", "test-device.json"), player.ToString());
        // A set and a delete are queued, and the deleted key returns the default at once; "size"
        // is still unsynced after 15 frames and synced by 25, so writes are held back before going
        // out.
        store.SetValue("size", "L");
        store.DeleteValue("gone");
        Assert.Equal("fallback", store.GetValue("gone", "fallback"));
        Frames(15);
        Assert.False(store.IsSynced("size"));
        Frames(10);
        Assert.True(store.IsSynced());
        Assert.Equal("L", (string)PlayerData()["size"]);
        Assert.Equal("blue", (string)PlayerData()["colour"]);
        Assert.Null(PlayerData()["gone"]);

        Restart();
        // A store that never connects still returns "L" after Restart and the default for deleted
        // or unknown keys, so values are also kept locally.
        CloundSyncBase offline = new GameObject("sync").AddComponent<CloundSyncBase>();
        Assert.Equal("L", offline.GetValue("size"));
        Assert.Equal("d", offline.GetValue("gone", "d"));
        Assert.Equal("d", offline.GetValue("never", "d"));
    }

    [Fact]
    public void AFailedSyncLeavesTheKeysUnsynced()
    {
        Login();
        CloundSyncBase store = new GameObject("sync").AddComponent<CloundSyncBase>();
        Frames(1);
        store.Connect();
        // With the player file deleted, syncs fail and the keys stay unsynced; once the file
        // exists again an explicit Sync sends them within one frame.
        File.Delete(ServerFile("PlayFab", "players", "test-device.json"));
        store.SetValue("size", "L");
        Frames(40);
        Assert.False(store.IsSynced("size"));
        Assert.False(store.IsSynced("appversion"));

        File.WriteAllText(ServerFile("PlayFab", "players", "test-device.json"), "{\"data\":{}}");
        store.Sync();
        Frames(1);
        Assert.True(store.IsSynced());
        Assert.Equal("L", (string)PlayerData()["size"]);
    }
}

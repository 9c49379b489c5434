/*
 * Runs the whole start sequence against the test server files and checks where it ends, "menu",
 * "update" or "fetch-failed", and what DataApi360 holds afterwards. The later tests call
 * ApplyContentFilter directly on groups built with Channel and Item, to pin down which groups,
 * channels and items it drops and how it flags new and updated channels. Restart keeps the server
 * files, so catalogue edits are seen by the next StartApp.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreX;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class StartTests : AppHost
{
    string CatalogueFile { get { return ServerFile("App42", "globalData", App42Helper.CHANNELSDOCID + ".json"); } }

    List<string> ChannelTitles()
    {
        return DataApi360.channelgroups.SelectMany(g => g.channels).Select(c => c.title).ToList();
    }

    [Fact]
    public void FirstStartCreatesTheUserFiltersTheCatalogueAndGoesToTheMenu()
    {
        // A first start is expected to create a user file and an empty favourites document and to
        // flag nothing as new or updated; only two groups survive the filter.
        Assert.Equal("menu", StartApp());

        Assert.True(DataApi360.HasSources());
        Assert.Equal(new[] { "Featured", "Travel" }, DataApi360.channelgroups.Select(g => g.title));
        Assert.Equal(new[] { "Top 360", "Cities" }, ChannelTitles());
        Assert.Equal(new[] { "Alps Flight", "Reef Dive" }, DataApi360.channelgroups[0].channels[0].content.Select(c => c.title));
        Assert.Equal("My Favorites", DataApi360.favs.Single().title);
        Assert.True(File.Exists(ServerFile("App42", "users", "test-device.json")));
        Assert.Equal("{\"empty\":true}", File.ReadAllText(ServerFile("App42", "userData", App42Helper.USERFAVSDOCID + ".json")));
        Assert.DoesNotContain(DataApi360.channelgroups.SelectMany(g => g.channels), c => c.isNew || c.isUpdated);
    }

    [Fact]
    public void SecondStartFindsTheUserAndFlagsNewAndUpdatedChannels()
    {
        StartApp();
        string docId = App42Helper.USERFAVSDOCID;
        JObject catalogue = JObject.Parse(File.ReadAllText(CatalogueFile));
        // The first channel's first item is retitled and a channel is added to the fourth group.
        // After Restart the first must be flagged updated, the new one new and "Cities" neither,
        // while the user document id stays the same and only one user-data file exists.
        catalogue["content"][0]["channels"][0]["content"][0]["title"] = "Alps Flight HD";
        ((JArray)catalogue["content"][3]["channels"]).Add(JObject.Parse("{\"title\":\"Harbours\",\"content\":[{\"title\":\"Sydney\",\"url\":\"u\"}]}"));
        File.WriteAllText(CatalogueFile, catalogue.ToString());
        Restart();

        Assert.Equal("menu", StartApp());

        Assert.Equal(docId, App42Helper.USERFAVSDOCID);
        Assert.Single(Directory.GetFiles(ServerFile("App42", "userData")));
        Dictionary<string, ChannelData> channels = DataApi360.channelgroups.SelectMany(g => g.channels).ToDictionary(c => c.title);
        Assert.True(channels["Top 360"].isUpdated);
        Assert.False(channels["Top 360"].isNew);
        Assert.True(channels["Harbours"].isNew);
        Assert.False(channels["Cities"].isNew || channels["Cities"].isUpdated);
    }

    [Fact]
    public void CachedFavouritesWinArePushedAndComeBackFromApp42()
    {
        StartApp();
        // The cached favourite differs from the server document; the next start lets the cache
        // win, pushes it and clears the cache, and the start after that reads the same item back
        // from App42.
        DataApi360.favs[0].AddContent("https://media.example/mine.mp4", "Mine");
        DataApi360.GetSource("user-favs").Cache();
        File.WriteAllText(ServerFile("App42", "userData", App42Helper.USERFAVSDOCID + ".json"), "{\"content\":[{\"title\":\"Server copy\"}]}");
        Restart();

        Assert.Equal("menu", StartApp());
        Assert.Equal("Mine", DataApi360.favs[0].content.Single().title);
        Assert.False(DataApi360.GetSource("user-favs").HasCache());
        Restart();

        Assert.Equal("menu", StartApp());
        Assert.Equal("My Favorites", DataApi360.favs.Single().title);
        Assert.Equal("Mine", DataApi360.favs[0].content.Single().title);
    }

    [Fact]
    public void StartEndsInFetchFailedWhenTheCatalogueOrSourceIsMissing()
    {
        // Three failures are covered: an unreadable catalogue, a missing one, and a "data-source"
        // naming no known source.
        File.WriteAllText(CatalogueFile, "not json");
        Assert.Equal("fetch-failed", StartApp());

        Restart();
        File.Delete(CatalogueFile);
        Assert.Equal("fetch-failed", StartApp());

        Restart();
        CxApi.Settings.Current.variables["data-source"] = "nowhere";
        Assert.Equal("fetch-failed", StartApp());
    }

    [Fact]
    public void AnUpdateTextWithoutTheVersionOpensTheUpdateManager()
    {
        // "2.5.0 required" makes the update mandatory and plain "2.5.0" optional; a text that also
        // lists "2.4.0" goes on to the menu, so the running version is expected to be 2.4.0.
        Assert.Equal("update", StartWithUpdateText("2.5.0 required"));
        Assert.True(UpdateAppManager.isRequired);
        Assert.Equal("market://details", UpdateAppManager.url);
        Assert.Equal("update", StartWithUpdateText("2.5.0"));
        Assert.False(UpdateAppManager.isRequired);
        Assert.Equal("menu", StartWithUpdateText("2.4.0, 2.5.0 required"));
    }

    string StartWithUpdateText(string text)
    {
        Restart();
        CxApi.Settings.Current.variables["update-360"] = text;
        CxApi.Settings.Current.variables["updateurl-360"] = "market://details";
        return StartApp();
    }

    [Fact]
    public void AnUpdateIsRequiredADayAfterTheLastFetch()
    {
        StartApp();
        Assert.False(FetchContent.IsUpdateRequired());
        // One minute short of a day, 86340 seconds, needs no update; 120 seconds later, at 86460,
        // one is required.
        Frames(1, 60 * 60 * 24 - 60);
        Assert.False(FetchContent.IsUpdateRequired());
        Frames(1, 120);
        Assert.True(FetchContent.IsUpdateRequired());
    }

    static ChannelData Channel(string title, params ContentData[] content)
    {
        return new ChannelData { title = title, content = content.ToList() };
    }

    static ContentData Item(ContentData.ContentInfoType type, ContentData.PlayerType player = ContentData.PlayerType.UseDefault)
    {
        // Items are titled "type/player" so the assertions can read which kinds survived.
        return new ContentData { title = type + "/" + player, type = type, playerType = player };
    }

    [Fact]
    public void TheContentFilterDropsTypesPlayersBrandsStoresRequirementsAndEmptyParents()
    {
        // Of the ten items in "mixed" only the plain Video360 and the Video2D on Cinema360 are
        // expected to remain.
        ChannelData mixed = Channel("mixed",
            Item(ContentData.ContentInfoType.Video360), Item(ContentData.ContentInfoType.Video2D, ContentData.PlayerType.Cinema360),
            Item(ContentData.ContentInfoType.Image), Item(ContentData.ContentInfoType.Image360), Item(ContentData.ContentInfoType.MusicAudio),
            Item(ContentData.ContentInfoType.MusicVideo2D), Item(ContentData.ContentInfoType.VRAd),
            Item(ContentData.ContentInfoType.Video360, ContentData.PlayerType.Club360),
            Item(ContentData.ContentInfoType.Video360, ContentData.PlayerType.Emulate2dTo360),
            Item(ContentData.ContentInfoType.Video360, ContentData.PlayerType.StaticFullscreen));
        // The brand "VRKIX" channel is dropped, while "ios,Android" is kept like the group's
        // "android", so store names match regardless of case; "requires" is dropped.
        ChannelData brand = Channel("brand", Item(ContentData.ContentInfoType.Video360));
        brand.brands = "VRKIX";
        ChannelData store = Channel("store", Item(ContentData.ContentInfoType.Video360));
        store.stores = "ios,Android";
        ChannelData requires = Channel("requires", Item(ContentData.ContentInfoType.Video360));
        requires.requires = "login";
        ChannelData trailer = Channel("trailer", Item(ContentData.ContentInfoType.VRAd));
        // "VRAD" channels are dropped unless vrTrailersRunning is set, and a channel or group left
        // empty by the item rules, such as "images" or "emptied", is dropped too.
        trailer.requires = "VRAD";
        ChannelData onlyImages = Channel("images", Item(ContentData.ContentInfoType.Image));
        DataApi360.channelgroups.Add(new ChannelGroupData { title = "kept", channels = { mixed, brand, store, requires, trailer, onlyImages } });
        DataApi360.channelgroups.Add(new ChannelGroupData { title = "emptied", channels = { Channel("club", Item(ContentData.ContentInfoType.Video360, ContentData.PlayerType.Club360)) } });
        DataApi360.channelgroups.Add(new ChannelGroupData { title = "other brand", brands = "vrkix", channels = { Channel("x", Item(ContentData.ContentInfoType.Video360)) } });
        DataApi360.channelgroups.Add(new ChannelGroupData { title = "other store", stores = "ios", channels = { Channel("y", Item(ContentData.ContentInfoType.Video360)) } });
        DataApi360.channelgroups.Add(new ChannelGroupData { title = "our brand", brands = "360,vrkix", stores = "android" , channels = { Channel("z", Item(ContentData.ContentInfoType.Video360)) } });

        DataApi360.ApplyContentFilter();

        Assert.Equal(new[] { "kept", "our brand" }, DataApi360.channelgroups.Select(g => g.title));
        Assert.Equal(new[] { "mixed", "store", "z" }, ChannelTitles());
        Assert.Equal(new[] { "Video360/UseDefault", "Video2D/Cinema360" }, mixed.content.Select(c => c.title));

        trailer.content.Add(Item(ContentData.ContentInfoType.VRAd));
        DataApi360.channelgroups = new List<ChannelGroupData> { new ChannelGroupData { title = "ads", channels = { trailer } } };
        // With vrTrailersRunning on, the "VRAD" trailer channel is kept.
        AdLoader.vrTrailersRunning = true;
        DataApi360.ApplyContentFilter();
        Assert.Equal(new[] { "trailer" }, ChannelTitles());
    }

    [Fact]
    public void FreshnessIsOnlyRecordedOnFirstAndUpdateSessionsAndKeyedByCleanTitles()
    {
        // The freshness key joins the group and channel titles lowercased with spaces and symbols
        // removed: "Sports & Fun" and "Top +1" give "app.h.sportsfuntop1". The first run stores a
        // value there without marking the channel new.
        ChannelGroupData group = new ChannelGroupData { title = "Sports & Fun", channels = { Channel("Top +1", Item(ContentData.ContentInfoType.Video360)) } };
        DataApi360.channelgroups.Add(group);
        DataApi360.ApplyContentFilter();
        Assert.False(group.channels[0].isNew);
        Assert.NotEqual(string.Empty, PlayerPrefs.GetString("app.h.sportsfuntop1"));

        Restart();
        // On the run with the raised appVersion the changed item is not flagged updated, and a
        // repeat run on the same version flags neither new nor updated.
        CxApi.Settings.Current.appVersion = "9.0.0";
        group.channels[0].content[0].title = "changed";
        DataApi360.channelgroups.Add(group);
        DataApi360.ApplyContentFilter();
        Assert.False(group.channels[0].isUpdated);

        Restart();
        CxApi.Settings.Current.appVersion = "9.0.0";
        DataApi360.channelgroups.Add(group);
        DataApi360.ApplyContentFilter();
        Assert.False(group.channels[0].isUpdated || group.channels[0].isNew);
    }
}

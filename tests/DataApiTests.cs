using System.Linq;
using CoreX;
using UnityEngine;
using Xunit;

public class DataApiTests : AppHost
{
    [Fact]
    public void ToggleFavoriteAddsThenRemovesAndCachesEachChange()
    {
        StartApp();
        // The trailing 1 passed to ToggleFavorite names a channel index, so this second channel
        // lets the test check that the item lands in favs[1], not in the first channel.
        DataApi360.favs.Add(ChannelData.Create("Second", true));

        Assert.True(DataApi360.ToggleFavorite("u1", "One", ContentData.ContentInfoType.Video2D, 1));
        Assert.True(DataApi360.IsFavorite("u1"));
        Assert.Same(DataApi360.favs[1], DataApi360.GetFirstChannelForFavorite("u1"));
        // Each toggle is expected to be cached at once under "cache.user-favs", so the quoted url
        // appears there after adding and is gone after removing.
        Assert.Contains("\"u1\"", PlayerPrefs.GetString("cache.user-favs"));

        Assert.False(DataApi360.ToggleFavorite("u1", "One", ContentData.ContentInfoType.Video2D, 1));
        Assert.False(DataApi360.IsFavorite("u1"));
        Assert.Null(DataApi360.GetFirstChannelForFavorite("u1"));
        Assert.DoesNotContain("\"u1\"", PlayerPrefs.GetString("cache.user-favs"));

        // With no favourites channels left, a toggle without an index is expected to add nothing
        // and report false.
        DataApi360.favs.Clear();
        Assert.False(DataApi360.ToggleFavorite("u1", "One", ContentData.ContentInfoType.Video2D));
        Assert.False(DataApi360.IsFavorite("u1"));
    }

    [Fact]
    public void JsonImportsRoundTripAndBadTextLeavesTheListsAsTheyWere()
    {
        StartApp();
        DataApi360.favs[0].AddContent("u1", "Annulled");
        string favs = DataApi360.ExportAllFavs();
        string groups = DataApi360.ExportAllChannelGroups();
        // ClearAllData empties the lists, so the exported strings are the only copy the imports
        // below can restore from.
        DataApi360.ClearAllData();

        Assert.True(DataApi360.ImportAllFavs(favs));
        Assert.True(DataApi360.ImportAllChannelGroups(groups));
        Assert.Equal("Annulled", DataApi360.favs[0].content[0].title);
        Assert.Equal(new[] { "Featured", "Travel" }, DataApi360.channelgroups.Select(g => g.title));
        // Plain text and valid JSON of the wrong shape must both be rejected by every importer,
        // and the counts after the loop show a failed import leaves the lists unchanged.
        foreach (string bad in new[] { "not json", "{\"other\":[]}" })
        {
            Assert.False(DataApi360.ImportAllFavs(bad));
            Assert.False(DataApi360.ImportAllChannelGroups(bad));
            Assert.False(DataApi360.ImportAllTodos(bad));
        }
        Assert.Single(DataApi360.favs);
        Assert.Equal(2, DataApi360.channelgroups.Count);

        Assert.Equal("Extra", DataApi360.ImportAddChannelGroup("{\"title\":\"Extra\"}").title);
        Assert.Equal(3, DataApi360.channelgroups.Count);
        Assert.True(DataApi360.ImportAllTodos("{\"content\":[{\"title\":\"Watch\",\"url\":\"u2\"}]}"));
        Assert.Equal("u2", DataApi360.todos.Single().url);
    }

    [Fact]
    public void PushWritesTheCatalogueThatTheNextFetchReads()
    {
        StartApp();
        DataApi360.channelgroups[0].title = "Edited";
        object result = "none";
        // result starts as "none" so success, an error callback and no callback can be told apart;
        // an unknown source name is expected to reach the error callback with null.
        DataApi360.Push("channels", ok => result = "pushed", e => result = e);
        Assert.Equal("pushed", result);
        DataApi360.Push("nowhere", ok => result = "pushed", e => result = e);
        Assert.Null(result);

        Restart();
        StartApp();
        Assert.Equal("Edited", DataApi360.channelgroups[0].title);
    }

    [Fact]
    public void TheBrandConfigIsLoadedOnce()
    {
        AppConfigData config = DataApi360.GetAppConfigData();
        Assert.Equal("360", config.brand);
        Assert.Equal(new[] { "My Favorites", "Channels" }, config.channelgroups.Select(g => g.title));
        Assert.True(config.channelgroups[0].isFavs);
        // The config is loaded once, so changing the brand afterwards still returns the same
        // instance; after Restart the brand is set first, and no config is expected for it.
        CxApi.Settings.Current.variables["brand"] = "vrkix";
        Assert.Same(config, DataApi360.GetAppConfigData());

        Restart();
        CxApi.Settings.Current.variables["brand"] = "vrkix";
        Assert.Null(DataApi360.GetAppConfigData());
    }
}

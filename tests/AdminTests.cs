/*
 * Tests how an admin build gets its content. Each test writes a spreadsheet of tables into this
 * test's copy of the CloudConnector server folder. It then runs PersistenceAdminSheets.Fetch
 * directly or a full app start, and checks either the groups, channels and content parsed into
 * DataApi360 or the error reported. The admin build flag is added in the constructor and again
 * after each Restart, because Restart resets static state.
 */
using System.IO;
using System.Linq;
using CoreX;
using Xunit;

public class AdminTests : AppHost
{
    public AdminTests()
    {
        CxApi.Settings.Current.buildFlags.Add("admin");
    }

    /// <summary>
    /// Wraps the comma-joined table objects in a JSON array and overwrites spreadsheet.json, so
    /// each test replaces the whole spreadsheet.
    /// </summary>
    void Sheet(string tables)
    {
        File.WriteAllText(ServerFile("CloudConnector", "spreadsheet.json"), "[" + tables + "]");
    }

    /// <summary>
    /// failure starts as the marker "none", so "none" means Fetch called neither callback before
    /// returning, null means the success callback ran, and anything else is the error handed to the
    /// failure callback.
    /// </summary>
    static object Fetch()
    {
        object failure = "none";
        new PersistenceAdminSheets().Fetch(ok => failure = null, e => failure = e);
        return failure;
    }

    [Fact]
    public void AnAdminStartReadsTheSpreadsheetUnfilteredAndGoesToTheMenu()
    {
        Assert.Equal("menu", StartApp());

        ChannelGroupData group = DataApi360.channelgroups.Single();
        Assert.Equal(("Staff Picks", "360", "android", "#FF9800"), (group.title, group.brands, group.stores, group.color));
        Assert.Equal(new[] { "Oceans", "Skies" }, group.channels.Select(c => c.title));
        ChannelData oceans = group.channels[0];
        Assert.True(oceans.isBrandChannel && oceans.randomize && !oceans.allowad);
        Assert.Equal(("360", "android", "default", "More Info"), (oceans.brands, oceans.stores, oceans.icon, oceans.actionLabel));
        Assert.Equal("[360 | store: android]", oceans.adminNotes);
        Assert.Equal(new[] { "Whale Song", "Kelp Forest" }, oceans.content.Select(c => c.title));
        ContentData aurora = group.channels[1].content.Single();
        Assert.Equal((ContentData.ContentInfoType.Image360, ContentData.PlayerType.StaticFullscreen), (aurora.type, aurora.playerType));
        Assert.True(group.channels[1].allowad && !group.channels[1].randomize && group.channels[1].adminNotes == "");

        Restart();
        CxApi.Settings.Current.buildFlags.Add("admin");
        // Pointing admin-data-source2 at "channels" makes the admin start read another source,
        // which here gives four groups instead of the spreadsheet's one.
        CxApi.Settings.Current.variables["admin-data-source2"] = "channels";
        Assert.Equal("menu", StartApp());
        Assert.Equal(new[] { "Featured", "Apple Picks", "Music", "Travel" }, DataApi360.channelgroups.Select(g => g.title));
    }

    [Fact]
    public void TagsParseInAnyCaseAndUnknownTagsFallBack()
    {
        string[] types = { "image", "IMAGE-360", "audio", "musicvideo-2d", "Video-2D", "video-360", "vrad", "hologram" };
        string[] players = { "default", "Plane360", "cinema360", "club360", "emulated360", "fullscreen", "360", "dome" };
        // Row i gets Title i, so each asserted position maps back to its type and player tag; only
        // row 0 has a channel title, All, and the assert below expects all eight rows in that one
        // channel.
        string rows = string.Join(",", types.Select((t, i) => "{\"CTitle\":\"" + (i == 0 ? "All" : "") + "\",\"Title\":\"" + i + "\",\"Type\":\"" + t + "\",\"Player\":\"" + players[i] + "\"}"));
        // A table named with a leading * is read as a group titled by the rest of the name, G
        // here, and the T table after it fills that group.
        Sheet("{\"name\":\"*G\",\"rows\":[{}]},{\"name\":\"T\",\"rows\":[" + rows + "]}");

        Assert.Null(Fetch());

        ChannelData all = DataApi360.channelgroups.Single().channels.Single();
        // The last row's unknown tags, hologram and dome, both come out as 0, the same value the
        // dome row shares with default.
        Assert.Equal(new[] { 6, 5, 3, 2, 1, 0, 4, 0 }, all.content.Select(c => (int)c.type));
        Assert.Equal(new[] { 0, 5, 4, 6, 3, 2, 1, 0 }, all.content.Select(c => (int)c.playerType));
        Assert.Equal("G", DataApi360.channelgroups[0].title);
        int calls = 0;
        // A second fetch with no failure callback still calls the success callback exactly once.
        new PersistenceAdminSheets().Fetch(ok => calls++, null);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void AChannelTableBeforeAnyGroupOrRowsThatDoNotParseFail()
    {
        Sheet("{\"name\":\"T\",\"rows\":[{\"CTitle\":\"A\",\"Title\":\"a\",\"Type\":\"\",\"Player\":\"\"}]}");
        // With no * table ahead of it, the channel table has no group, and a full start then ends
        // in the fetch-failed scene.
        Assert.Equal("Expected channel group", Fetch());
        Assert.Equal("fetch-failed", StartApp());

        Restart();
        CxApi.Settings.Current.buildFlags.Add("admin");
        Sheet("{\"name\":\"*G\",\"rows\":[{\"Title\":\"Group\"}]},{\"name\":\"T\",\"rows\":[{\"CTitle\":\"A\",\"Title\":\"a\"}]}");
        // The message names the group, taken from its row's Title, and 1 for its only channel row,
        // which lacks Type and Player.
        Assert.Equal("Error in loading sheet content (Group/1)", Fetch());
        Assert.Equal("fetch-failed", StartApp());
    }
}

/*
 * Drives the FavsManager screen end to end: Open seeds two items and a second playlist, registers
 * Build as the setup for the "favs" scene and loads it, and Build wires bare GameObjects into
 * every list, button root and dialog the manager reads. Tests then call the manager's click
 * handlers directly, advance frames so deferred work runs, and read results back through Label,
 * Marked, the DataApi360 lists and PlayerPrefs. Restart separates phases, so init flags and picker
 * paths are set before each Open.
 */
using System.IO;
using System.Linq;
using CoreX;
using ImageAndVideoPicker;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The favourites screen, built from the objects FavsManager's fields and look-ups name.
public class FavsTests : AppHost
{
    /// <summary>
    /// playlists and videos are the parents of the template rows, so child 0 of each list is the
    /// template and generated rows start at index 1.
    /// </summary>
    FavsManager fm;
    Transform playlists, videos;
    GameObject details;

    static GameObject Ui(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<Image>();
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// A row template sits in its own "list" parent with a Text label child and a
    /// SelectVisibilityHandler whose mark Marked reads; playlists use an empty group and videos use
    /// "video".
    /// </summary>
    static GameObject Item(string group)
    {
        GameObject item = Ui("item", Ui("list").transform);
        Ui("label", item.transform).AddComponent<Text>();
        SelectVisibilityHandler h = item.AddComponent<SelectVisibilityHandler>();
        h.group = group;
        h.selectionMark = Ui("mark", item.transform);
        return item;
    }

    void Build()
    {
        fm = new GameObject("favs").AddComponent<FavsManager>();
        fm.firstChannelItem = Item("");
        fm.firstVideoItem = Item("video");
        playlists = fm.firstChannelItem.transform.parent;
        videos = fm.firstVideoItem.transform.parent;
        // The five roots are set by field name through reflection, so each string must match a
        // public FavsManager field exactly, or GetField returns null and the SetValue call throws.
        foreach (string root in new[] { "rootPlayPlaylist", "rootDetailsPlaylist", "rootDeletePlaylist", "rootAddPlaylistButton", "rootAddFileButton" })
        {
            typeof(FavsManager).GetField(root).SetValue(fm, Ui(root));
        }
        fm.rootEnterName = Ui("name dialog");
        Ui("input", fm.rootEnterName.transform).AddComponent<InputField>();
        fm.rootFileSettings = Ui("file dialog");
        // The dialog children and the root "@shuffle@" toggle are found by name later, so the
        // names matter; the file dialog starts inactive so tests can see whether a pick opened it.
        Ui("@360@", fm.rootFileSettings.transform).AddComponent<Toggle>();
        Ui("@name@", fm.rootFileSettings.transform).AddComponent<InputField>();
        fm.rootFileSettings.SetActive(false);
        Ui("@shuffle@").AddComponent<Toggle>();
        fm.txtNav = Ui("nav").AddComponent<Text>();
        VideoDetailsManager vdm = Ui("details").AddComponent<VideoDetailsManager>();
        // details keeps the panel owned by VideoDetailsManager so tests can check whether
        // selecting a video shows it.
        details = vdm.detailsPanel = Ui("panel");
        vdm.txtTitle = Ui("title", details.transform).AddComponent<Text>();
    }

    void Open()
    {
        StartApp();
        DataApi360.favs[0].AddContent("u1", "One");
        // The empty title is expected to be shown as "<untitled>".
        DataApi360.favs[0].AddContent("u2", "");
        DataApi360.favs.Add(ChannelData.Create("Road Trip", true));
        // Build runs when "favs" loads, and two frames let the manager fill both lists before
        // anything is asserted.
        Player.RegisterScene("favs", Build);
        Application.LoadLevel("favs");
        Frames(2);
    }

    static string Label(Transform list, int i) { return list.GetChild(i).GetComponentInChildren<Text>().text; }
    static bool Marked(Transform list, int i) { return list.GetChild(i).GetComponent<SelectVisibilityHandler>().selectionMark.activeSelf; }

    [Fact]
    public void TheScreenListsPlaylistsAndSelectsPlaylistsAndItems()
    {
        Open();
        Assert.Equal(new[] { "My Favorites", "Road Trip" }, new[] { Label(playlists, 1), Label(playlists, 2) });

        // Clicking playlist 2 and then playlist 1 checks that selection moves: only the last
        // clicked row stays marked.
        fm.ClickFav(playlists.GetChild(2).gameObject);
        fm.ClickFav(playlists.GetChild(1).gameObject);
        Frames(1);
        Assert.Equal("My Favorites", fm.txtNav.text);
        Assert.Equal(new[] { "One", "<untitled>" }, new[] { Label(videos, 1), Label(videos, 2) });
        Assert.True(Marked(playlists, 1) && !Marked(playlists, 2));
        Assert.False(details.activeSelf);
        Assert.True(fm.rootAddFileButton.activeSelf && fm.rootPlayPlaylist.activeSelf);

        fm.ClickVideo(videos.GetChild(1).gameObject);
        Assert.True(Marked(videos, 1) && details.activeSelf);
        Assert.Equal("One", details.GetComponentInChildren<Text>().text);

        // Under the "nolocal" flag both buttons must stay hidden; the add-file root is switched
        // off first, so the check shows the manager did not turn it back on.
        CxApi.Settings.Current.buildFlags.Add("nolocal");
        fm.rootAddFileButton.SetActive(false);
        fm.ClickFav(playlists.GetChild(2).gameObject);
        Frames(1);
        Assert.False(fm.rootAddFileButton.activeSelf || fm.rootPlayPlaylist.activeSelf);
    }

    [Fact]
    public void InitRequestsOpenAPlaylistTheNameDialogOrThePicker()
    {
        // The init_ statics are read when the screen opens: init_select picks a playlist by index
        // (1 gives "Road Trip"), init_addlist opens the name dialog, and init_addfile selects a
        // playlist and starts the picker.
        FavsManager.init_select = 1;
        Open();
        Assert.Equal("Road Trip", fm.txtNav.text);

        Restart();
        FavsManager.init_addlist = 0;
        Open();
        Assert.True(fm.rootEnterName.activeSelf);

        Restart();
        // The picker returns an existing server file, so the pick succeeds and the file dialog
        // opens one frame later.
        AndroidPicker.pathToPick = ServerFile("PlayFab", "title.json");
        FavsManager.init_addfile = 1;
        Open();
        Frames(1);
        Assert.Equal("Road Trip", fm.txtNav.text);
        Assert.True(fm.rootFileSettings.activeSelf);
    }

    [Fact]
    public void PlaylistsAreAddedAndRenamedThroughTheNameDialog()
    {
        Open();
        InputField input = fm.rootEnterName.GetComponentInChildren<InputField>();
        // Confirming the name dialog with no name is expected to add nothing, so there are still
        // two playlists.
        fm.ClickAddPlaylist();
        fm.ClickOKEditPlaylist();
        Assert.Equal(2, DataApi360.favs.Count);
        // Eight more named lists bring the total to ten, where the add-playlist button is expected
        // to hide; the tenth row reads "List 10".
        for (int i = 3; i <= 10; i++)
        {
            fm.ClickAddPlaylist();
            input.text = "List " + i;
            fm.ClickOKEditPlaylist();
        }
        Frames(1);
        Assert.Equal("List 10", Label(playlists, 10));
        Assert.False(fm.rootAddPlaylistButton.activeSelf);

        fm.ClickFav(playlists.GetChild(2).gameObject);
        fm.ClickEditPlaylist();
        Assert.Equal("Road Trip", input.text);
        // An empty name on an edit keeps the old title; the following rename to "Holiday" must
        // reach the data, the row, the nav text and the cache.
        input.text = "";
        fm.ClickOKEditPlaylist();
        fm.ClickEditPlaylist();
        input.text = "Holiday";
        fm.ClickOKEditPlaylist();
        Assert.Equal(("Holiday", "Holiday", "Holiday"), (DataApi360.favs[1].title, Label(playlists, 2), fm.txtNav.text));
        Assert.Contains("Holiday", PlayerPrefs.GetString("cache.user-favs"));
    }

    [Fact]
    public void LocalFilesAreAddedOnceEditedAndFollowed()
    {
        Open();
        fm.ClickFav(playlists.GetChild(1).gameObject);
        // Confirming settings for a url already in the playlist is expected to select its existing
        // row, row 1, instead of adding it again.
        fm.EditVideoSettings("u1", "", ContentData.ContentInfoType.Video2D);
        fm.ClickConfirmAddFile();
        Frames(3);
        Assert.True(Marked(videos, 1));
        fm.ClickFav(playlists.GetChild(2).gameObject);
        string path = ServerFile("PlayFab", "title.json");
        AndroidPicker.pathToPick = path + ".missing";
        fm.ClickAddVideo();
        Assert.False(fm.rootFileSettings.activeSelf);
        AndroidPicker.pathToPick = path;
        fm.ClickAddVideo();
        fm.ClickConfirmAddFile();
        fm.ClickAddVideo();
        fm.ClickConfirmAddFile();
        Frames(3);
        ContentData added = DataApi360.favs[1].content.Single();
        Assert.Equal(("file://" + path, "my local file", ContentData.ContentInfoType.Video2D), (added.url, added.title, added.type));
        Assert.True(Marked(videos, 1) && details.activeSelf);

        fm.EditVideoSettings(added.url, added.title, added.type);
        // For a Video2D item the 360 toggle opens off; turning it on and renaming changes the same
        // object to Video360 titled "Beach", and the change is cached.
        Assert.False(fm.rootFileSettings.transform.FindChild("@360@").GetComponent<Toggle>().isOn);
        fm.rootFileSettings.transform.FindChild("@360@").GetComponent<Toggle>().isOn = true;
        fm.rootFileSettings.transform.FindChild("@name@").GetComponent<InputField>().text = "Beach";
        fm.ClickConfirmAddFile();
        Assert.Equal(("Beach", ContentData.ContentInfoType.Video360), (added.title, added.type));
        Assert.Contains("Beach", PlayerPrefs.GetString("cache.user-favs"));

        // The item moves to playlist 0 at index 2, which is row 3. With a null channel only the
        // current, now empty list is rebuilt, leaving the template alone; with a channel the
        // screen switches to it and marks the item.
        DataApi360.favs[0].content.Add(added);
        DataApi360.favs[1].content.Clear();
        fm.OnVideoUnlisted(1, added, null);
        Frames(1);
        Assert.Equal(1, videos.childCount);
        fm.OnVideoUnlisted(1, added, DataApi360.favs[0]);
        Frames(3);
        Assert.Equal("My Favorites", fm.txtNav.text);
        Assert.True(Marked(videos, 3));
    }

    [Fact]
    public void PlayingOpensTheBoothOnThePlaylist()
    {
        Open();
        fm.ClickFav(playlists.GetChild(1).gameObject);
        fm.ClickVideo(videos.GetChild(2).gameObject);
        // Playing row 2 is expected to load "booth" at item index 1 in VR with this playlist
        // current.
        fm.ClickPlayVideo(true);
        Frames(1);
        Assert.Equal(("booth", 1, true), (Application.loadedLevelName, BoothManager.startItem, BoothManager.inVR));
        Assert.Same(DataApi360.favs[0], DataApi360.GetCurrentChannel());

        Restart();
        Open();
        fm.ClickFav(playlists.GetChild(1).gameObject);
        // Shuffle makes the start item random, so only its range over the two items is checked.
        GameObject.Find("@shuffle@").GetComponent<Toggle>().isOn = true;
        fm.ClickPlayAll(false);
        Frames(1);
        Assert.Equal("booth", Application.loadedLevelName);
        Assert.InRange(BoothManager.startItem, 0, 1);

        Restart();
        // With interstitials running, ClickBooth shows the cached ad at once and holds the booth
        // back: still "favs" after two frames, "booth" after six more.
        AdLoader.interstitialsRunning = true;
        Open();
        AdLoader.CacheInterstitial();
        fm.ClickBooth(playlists.GetChild(2).gameObject);
        Assert.False(AdLoader.HasInterstitial());
        Frames(2);
        Assert.Equal("favs", Application.loadedLevelName);
        Frames(6);
        Assert.Equal("booth", Application.loadedLevelName);
        Assert.Same(DataApi360.favs[1], DataApi360.GetCurrentChannel());
    }

    [Fact]
    public void BackClosesADialogOrPushesTheEditsAndLeaves()
    {
        Open();
        fm.ClickAddPlaylist();
        fm.rootEnterName.GetComponentInChildren<InputField>().text = "Kept";
        fm.ClickOKEditPlaylist();
        fm.ClickAddPlaylist();
        // The first Escape only closes the open name dialog. The second leaves for "menu", pushes
        // the favourites into the App42 user document and clears the cache, so a fresh start reads
        // "Kept" from the server.
        Player.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.False(fm.rootEnterName.activeSelf);
        Assert.Equal("favs", Application.loadedLevelName);

        Player.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Equal("menu", Application.loadedLevelName);
        Assert.False(DataApi360.GetSource("user-favs").HasCache());
        JObject pushed = JObject.Parse(File.ReadAllText(ServerFile("App42", "userData", App42Helper.USERFAVSDOCID + ".json")));
        Assert.Equal("Kept", (string)pushed["content"][2]["title"]);

        Restart();
        StartApp();
        Assert.Equal(new[] { "My Favorites", "Road Trip", "Kept" }, DataApi360.favs.Select(f => f.title));
    }

    [Fact]
    public void ADayAfterTheLastFetchTheScreenReloadsContent()
    {
        Open();
        // A day's worth of seconds after the last fetch, the screen is expected to go to
        // "fetch-content".
        Frames(1, 60 * 60 * 24);
        Frames(1);
        Assert.Equal("fetch-content", Application.loadedLevelName);
    }
}

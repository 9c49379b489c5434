/*
 * Drives the favourites screen. It builds one list item per saved playlist by cloning a hidden
 * template, and when a playlist is selected it rebuilds the video list from that playlist's
 * content the same way. Each clone is named by its index, and the click handlers parse that name
 * back to look up DataApi360.favs. Edits to playlists and files change DataApi360.favs in memory
 * and cache the "user-favs" source, and leaving the screen or playing pushes that cache. The
 * static init fields let the scene open with a playlist selected, the name dialog shown, or the
 * file picker started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ImageAndVideoPicker;

public class FavsManager : MonoBehaviour
{
  /// <summary>
  /// Start reads these one-shot requests and then resets all three to -1, so a later load of the
  /// scene opens plainly. Each value is a playlist index, and -1 means none.
  /// </summary>
  public static int init_select = -1;
  public static int init_addfile = -1;
  public static int init_addlist = -1;

	public GameObject firstChannelItem;
	public GameObject firstVideoItem;
	public GameObject rootPlayPlaylist;
  public GameObject rootDetailsPlaylist, rootDeletePlaylist;
  public GameObject rootAddPlaylistButton, rootAddFileButton;
  public GameObject rootEnterName, rootFileSettings;
  public Text txtNav;

  /// <summary>
  /// Index into DataApi360.favs of the selected playlist. It is -1 until one is clicked, and Update
  /// and the play and edit handlers all index with it.
  /// </summary>
  int _currentChannel = -1;
  /// <summary>
  /// Index of the last clicked video in the current playlist, which ClickPlayVideo passes on as the
  /// start video.
  /// </summary>
  int _lastVideo = -1;
	
  /// Called from unity - start
	void Start ()
  {
    firstVideoItem.SetActive(false);
    rootPlayPlaylist.SetActive(false);
    rootDetailsPlaylist.SetActive(false);
    rootEnterName.SetActive(false);
    rootAddFileButton.SetActive(false);

    // Each playlist becomes a clone named by its position, so item "0" maps to favs[0]. The
    // template is hidden afterwards and stays as child 0 of the list.
    List<ChannelData> favs = DataApi360.favs;
    int f = 0;
    foreach (ChannelData chi in favs)
    {
      AddChannelToUI(chi, f);
      f++;
    }
    firstChannelItem.SetActive(false);

    CoreX.CxApi.Analytics.TrackEvent("display-myfavs");

    // Only one init request runs. If several are set, select wins over add playlist, and add
    // playlist wins over add file.
    if (init_select > -1)
    {
      StartCoroutine(SelectStart(init_select));
    }
    else if (init_addlist > -1)
    {
      StartCoroutine(AddplaylistStart());
    }
    else if (init_addfile > -1)
    {
      StartCoroutine(AddFileStart(init_addfile));
    }

    init_select = -1;
    init_addlist = -1;
    init_addfile = -1;
  }

  IEnumerator SelectStart(int nr)
  {
    // Waiting to the end of the frame lets Start finish building the items before the lookup by
    // name. For example, playlist 2 is found as the object named "2".
    yield return new WaitForEndOfFrame();
    string snr = "" + nr;
    GameObject go = GameObject.Find(snr);
    ClickFav(go);
  }

  IEnumerator AddplaylistStart()
  {
    yield return new WaitForEndOfFrame();
    ClickAddPlaylist();
  }

  IEnumerator AddFileStart(int toPlaylist)
  {
    yield return new WaitForEndOfFrame();
    string snr = "" + toPlaylist;
    GameObject go = GameObject.Find(snr);
    ClickFav(go);
    yield return new WaitForEndOfFrame();
    ClickAddVideo();
  }

  /// Called from unity - end
  void OnDestroy()
  {
  }

  /// Adds an F,N item to the scrollable UI
  /// <param name="chi">programming info item</param>
  void AddChannelToUI(ChannelData chi, int channel)
  {
    // Clones the hidden template under the same parent with the same scale. The clone's name holds
    // the playlist index, which ClickFav and ClickBooth parse back, and its first child carries
    // the title text.
    GameObject go = Instantiate(firstChannelItem);
    go.name = "" + channel;
    RectTransform goRect = go.GetComponent<RectTransform>();
    goRect.parent = firstChannelItem.transform.parent;
    goRect.localScale = firstChannelItem.transform.localScale;
    go.SetActive(true);

    Text goName = goRect.transform.GetChild(0).GetComponentInChildren<Text>();
    goName.text = chi.title;
  }

  void SetSprite(Image img, string spriteName)
  {
    // Names starting with "http:" are loaded by an added SpriteLoader component. Any other name
    // loads from Resources under "channels/", and a missing sprite leaves the image unchanged.
    if (spriteName.StartsWith("http:"))
    {
      SpriteLoader ld = img.gameObject.AddComponent<SpriteLoader>();
      ld.spriteURL = spriteName;
    }
    else
    {
      Sprite spr = Resources.Load<Sprite>("channels/" + spriteName);
      if (spr != null)
      {
        img.sprite = spr;
      }
    }
  }

  public void ClickBack()
  {
    // Back first closes an open file-settings or name dialog. Only when neither is open does it
    // push favourites and go to the menu scene.
    if (rootFileSettings.activeSelf)
    {
      ClickCancelAddFile();
      return;
    }
    else if (rootEnterName.activeSelf)
    {
      ClickCancelEditPlaylist();
      return;
    }
    PushToCloud();
    Application.LoadLevel("menu");
  }

  void PushToCloud()
  {
    // Pushes only when the "user-favs" source holds a cache, which the edit handlers here write
    // after each change.
    if (DataApi360.GetSource("user-favs").HasCache())
    {
      DataApi360.Push("user-favs", null, null);
    }
  }

  public void ClickPlayVideo(bool inVR)
  {
    PushToCloud();
    BoothManager.OpenBoothForPlaylist(_currentChannel, inVR, _lastVideo);
  }

  public void ClickPlayAll(bool inVR)
  {
    PushToCloud();
    // Random.Range with ints excludes the upper bound, so with 5 videos the start index is 0 to 4.
    // With one video, or with shuffle off, play starts at 0.
    bool shuffle = GameObject.Find("@shuffle@").GetComponent<Toggle>().isOn;
    int videoToPlay = 0;
    if (shuffle && DataApi360.favs[_currentChannel].content.Count > 1)
    {
      videoToPlay = Random.Range(0, DataApi360.favs[_currentChannel].content.Count);
    }
    BoothManager.OpenBoothForPlaylist(_currentChannel, inVR, videoToPlay);
  }

  public void ClickFavs()
  {
    Application.LoadLevel("favs");
  }

  public void ClickFav(GameObject fav)
  {
    int nr = 0;
    // A name that doesn't parse leaves nr at 0, which selects the first playlist.
    int.TryParse(fav.name, out nr);
    SelectVisibilityHandler.SelectGroup("");
    fav.GetComponent<SelectVisibilityHandler>().Select(true);
    OnClickChannel(nr);
  }

  public const int MAX_PLAYLISTS = 10;

  public void ClickPreview()
  {
  }

  void OnClickChannel(int channel)
  {
    // Opening a playlist shows its details panel and clears the video details, since no video in
    // it is selected yet.
    rootDetailsPlaylist.SetActive(true);
    rootDeletePlaylist.SetActive(false);
    VideoDetailsManager vdm = FindObjectOfType<VideoDetailsManager>();
    vdm.SetVideo(null);
    
    _currentChannel = channel;
    List<ContentData> data = DataApi360.favs[channel].content;

    txtNav.text = DataApi360.favs[channel].title;
    
    Transform rootTr = firstVideoItem.GetComponent<RectTransform>().parent;
    // delete the existing ones
    for (int i = 1; i < rootTr.childCount; i++)
    {
      Destroy(rootTr.GetChild(i).gameObject);
    }
    
    int f = 0;
    foreach (ContentData chi in data)
    {
      AddVideoToUI(chi, f);
      f++;
    }
    firstVideoItem.SetActive(false);
    // The add-file button stays hidden in builds with the "nolocal" flag.
    if (!CoreX.CxApi.Settings.HasBuildFlag("nolocal"))
    {
      rootAddFileButton.SetActive(true);
    }
  }

  /// Adds an F,N item to the scrollable UI
  /// <param name="ci">programming info item</param>
  void AddVideoToUI(ContentData ci, int video)
  {
    GameObject go = Instantiate(firstVideoItem);
    // Video items follow the same scheme as playlist items: each is named by its index into the
    // playlist's content, and "<untitled>" is shown when the title is missing.
    go.name = "" + video;
    RectTransform goRect = go.GetComponent<RectTransform>();
    goRect.parent = firstVideoItem.transform.parent;
    goRect.localScale = firstVideoItem.transform.localScale;
    go.SetActive(true);

    Text goName = goRect.transform.GetChild(0).GetComponentInChildren<Text>();
    goName.text = ci.title;
    if (string.IsNullOrEmpty(goName.text))
    {
      goName.text = "<untitled>";
    }
  }

  public void ClickOKEditPlaylist()
  {
    string name = rootEnterName.GetComponentInChildren<InputField>().text;

    // _addingNewChannel decides whether OK creates a playlist or renames the current one.
    // ClickAddPlaylist sets it and ClickEditPlaylist clears it. An empty name does neither but
    // still closes the dialog.
    if (_addingNewChannel)
    {
      CoreX.CxApi.Analytics.TrackEvent("favs-addplaylist");
      if (!string.IsNullOrEmpty(name))
      {
        ChannelData newChi = ChannelData.Create(name, true);
        DataApi360.favs.Add(newChi);
        DataApi360.GetSource("user-favs").Cache();
        // The new playlist is last in favs, so its item gets index Count - 1, for example 3 after
        // adding to three playlists.
        AddChannelToUI(newChi, DataApi360.favs.Count - 1);
      }
    }
    else
    {
      if (!string.IsNullOrEmpty(name))
      {
        CoreX.CxApi.Analytics.TrackEvent("favs-editplaylist");
        ChannelData chi = DataApi360.favs[_currentChannel];
        chi.title = name;
        DataApi360.GetSource("user-favs").Cache();

        // The child index is the playlist index plus one because the hidden template sits at child
        // 0. ClickFav then reselects the item, which rebuilds the video list.
        Transform tr = firstChannelItem.transform.parent.GetChild(_currentChannel+1); // hide the first
        Text goName = tr.GetChild(0).GetComponentInChildren<Text>();
        goName.text = name;

        ClickFav(tr.gameObject);
      }
    }
    _addingNewChannel = false;
    rootEnterName.SetActive(false);
  }

  public void ClickCancelEditPlaylist()
  {
    _addingNewChannel = false;
    rootEnterName.SetActive(false);
  }

  public void ClickAddPlaylist()
  {
    _addingNewChannel = true;
    rootEnterName.SetActive(true);
  }

  bool _addingNewChannel = false;

  public void ClickEditPlaylist()
  {
    _addingNewChannel = false;
    rootEnterName.GetComponentInChildren<InputField>().text = DataApi360.favs[_currentChannel].title;
    rootEnterName.SetActive(true);
  }

  public void OnVideoUnlisted(int unlistedChannelNr, ContentData ci, ChannelData chiNew)
  {
    // Without a new playlist, the current one is simply rebuilt. Otherwise, when the change
    // concerns the shown playlist, the code finds the new playlist's index and the video's index
    // by URL and selects both.
    if (chiNew == null)
    {
      OnClickChannel(_currentChannel);
      return;
    }

    int newChannel = 0;
    int newVideo = 0;

    if (unlistedChannelNr != _currentChannel)
      return;

    // If chiNew isn't in favs, or no URL matches, the index stays 0.
    for (int i = 0; i < DataApi360.favs.Count; i++)
    {
      if (chiNew == DataApi360.favs[i])
      {
        newChannel = i;
        break;
      }
    }
    for (int i = 0; i < DataApi360.favs[newChannel].content.Count; i++)
    {
      if (ci.url == DataApi360.favs[newChannel].content[i].url)
      {
        newVideo = i;
        break;
      }
    }
    StartCoroutine(SelectChannelVideo(newChannel, newVideo));
  }

  IEnumerator SelectChannelVideo(int channel, int video)
  {
    // The two frame waits let the Destroy calls made by the playlist selection finish, so
    // GetChild(video + 1) counts only the newly built items.
    ClickFav(firstChannelItem.transform.parent.GetChild(channel + 1).gameObject); //slot 0 is hidden
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    ClickVideo(firstVideoItem.transform.parent.GetChild(video + 1).gameObject); //slot 0 is hidden
  }

  public void ClickVideo(GameObject vid)
  {
    int nr = 0;
    // Remembers the index for ClickPlayVideo before showing this video's details.
    int.TryParse(vid.name, out nr);
    _lastVideo = nr;
    SelectVisibilityHandler.SelectGroup("video");
    vid.GetComponent<SelectVisibilityHandler>().Select(true);
    OnClickVideo(_currentChannel, nr);
  }

  void OnClickVideo(int channel, int video)
  {
    VideoDetailsManager vdm = FindObjectOfType<VideoDetailsManager>();
    vdm.SetVideo(DataApi360.favs[channel].content[video]);
  }

  /// Called from unity
  public void ClickBooth(GameObject go)
  {
    int nr = 0;
    int.TryParse(go.name, out nr);
    StartCoroutine(OpenBooth(nr));
  }

  /// Attempts to start the transition into the selected booth
  IEnumerator OpenBooth(int channel)
  {
    // When an interstitial can be shown, it is shown first and the booth opens 0.6 seconds later.
    if (AdLoader.CanShowInterstitial())
    {
      AdLoader.ShowInterstitial();
      yield return new WaitForSeconds(0.6f);
    }

    // Open the booth scene
    BoothManager.OpenBooth(DataApi360.favs[channel], false);
  }

  void Update()
  {
    // Once FetchContent's daily deadline passes, loading its scene fetches the content again, and
    // nothing else in Update runs that frame.
    if (FetchContent.IsUpdateRequired())
    {
      Application.LoadLevel("fetch-content");
      return;
    }

    if(Input.GetKeyDown(KeyCode.Escape))
    {
      ClickBack();
    }

    // The add-playlist button shows only while there are fewer than MAX_PLAYLISTS playlists. The
    // play controls show only for a selected playlist with at least one video.
    rootAddPlaylistButton.SetActive(DataApi360.favs.Count < MAX_PLAYLISTS);
    rootPlayPlaylist.SetActive(_currentChannel != -1 && DataApi360.favs[_currentChannel].content.Count > 0);
  }

  /// <summary>
  /// Holds either the picked file path of a video being added or the stored content URL of one
  /// being edited. ClickConfirmAddFile reads it according to the mode.
  /// </summary>
  string _lastSelectedFilePath;
  bool _editFileSettings = false;

  public void EditVideoSettings(string url, string title, ContentData.ContentInfoType tp)
  {
    // Puts the file-settings dialog in edit mode, prefilled with the title, with the 360 toggle on
    // only for Video360 content.
    _editFileSettings = true;
    _lastSelectedFilePath = url;

    Toggle tgl360 = rootFileSettings.transform.FindChild("@360@").GetComponent<Toggle>();
    InputField ipt = rootFileSettings.transform.FindChild("@name@").GetComponent<InputField>();
    ipt.text = title;
    tgl360.isOn = (tp == ContentData.ContentInfoType.Video360);

    rootFileSettings.SetActive(true);
  }

  public void ClickAddVideo()
  {
    ImageAndVideoPicker.AndroidPicker.BrowseVideo();
  }

  public void ClickConfirmAddFile()
  {
    Toggle tgl360 = rootFileSettings.transform.FindChild("@360@").GetComponent<Toggle>();
    InputField ipt = rootFileSettings.transform.FindChild("@name@").GetComponent<InputField>();
    string name = ipt.text;
    // The toggle picks between Video360 and Video2D, and an empty name becomes "my local file".
    ContentData.ContentInfoType ct = tgl360.isOn ? ContentData.ContentInfoType.Video360 : ContentData.ContentInfoType.Video2D;
    if (string.IsNullOrEmpty(name))
    {
      name = "my local file";
    }
    if (_editFileSettings)
    {
      CoreX.CxApi.Analytics.TrackEvent("favs-editfile");
      ContentData ci = DataApi360.favs[_currentChannel].GetContent(_lastSelectedFilePath);
      if(ci != null)
      {
        ci.title = name;
        ci.type = ct;
      }
      DataApi360.GetSource("user-favs").Cache();
    }
    else
    {
      CoreX.CxApi.Analytics.TrackEvent("favs-addfile");
      string url = "file://" + _lastSelectedFilePath;
      if (!DataApi360.favs[_currentChannel].HasContent(url))
      {
        DataApi360.favs[_currentChannel].AddContent(url, name, ct);
      }
      DataApi360.GetSource("user-favs").Cache();
    }
    rootFileSettings.SetActive(false);

    // Selects the edited video, or else the last video of the playlist, which is where a newly
    // added file lands.
    ChannelData playlist = DataApi360.favs[_currentChannel];
    // In edit mode the edited item is found again by its URL. In add mode the new file is the last
    // entry, so for example the fourth file selects index 3.
    StartCoroutine(SelectChannelVideo(_currentChannel, _editFileSettings ? playlist.content.IndexOf(playlist.GetContent(_lastSelectedFilePath)) : playlist.content.Count - 1));
  }

  public void ClickCancelAddFile()
  {
    rootFileSettings.SetActive(false);
  }

  void OnEnable()
  {
    // Picker events are subscribed only while the component is enabled and are removed again in
    // OnDisable.
    PickerEventListener.onVideoSelect += OnVideoSelect;
    PickerEventListener.onError += OnError;
    PickerEventListener.onCancel += OnCancel;
  }

  void OnDisable()
  {
    PickerEventListener.onVideoSelect -= OnVideoSelect;
    PickerEventListener.onError -= OnError;
    PickerEventListener.onCancel -= OnCancel;
  }

  void OnVideoSelect(string vidPath)
  {
    // A picked file opens the settings dialog in add mode, and the path is kept for
    // ClickConfirmAddFile.
    _editFileSettings = false;

    rootFileSettings.SetActive(true);
    _lastSelectedFilePath = vidPath;
  }

  void OnError(string errorMsg)
  {
    Debug.Log("Error : " + errorMsg);
  }

  void OnCancel()
  {
    Debug.Log("Cancel by user");
  }
}
